/*
 * Hosts the scribble editor screen and acts as the IScribbleEditor view side of a
 * ScribbleEditorController that it creates with itself. OnCreate builds the scribble view, a
 * bottom sheet wrapped by the nested pen toolbar controller, and a floating pin text editor. It
 * then creates the controller and links each toolbar menu item to one of the controller's actions.
 * The controller must exist before InitToolbar reads its buttons, and the toolbar must exist
 * before saved state is reapplied. Instrument settings, grid visibility, selected tool, sheet
 * state and pin text are carried across re-creation in the instance state bundle. On destroy, the
 * activity detaches itself from the controller and clears the scribble view.
 */
using System;
using System.Collections.Generic;
using AudioNote.Controller;
using AudioNote.Model;
using AudioNote.Controls;
using AudioNote.Forms;
using AudioNote.Platform.Droid.Adapter;
using AudioNote.Platform.Droid.Controls;
using AudioNote.Platform.Droid.Forms;
using AudioNote.Platform.Droid.Model;
using AudioNote.Platform.Droid.Util;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.Content;
using Google.Android.Material.BottomSheet;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Android.Graphics;

namespace AudioNote.Platform.Droid.Activities
{
  using View = Android.Views.View;

  /// <summary>
  /// AdjustPan makes the window pan instead of resizing when the keyboard opens for the pin text
  /// editor.
  /// </summary>
  [Activity(Label = "@string/scribbleTitle", Theme = "@style/Theme.Selletor.NoActionBar", WindowSoftInputMode = SoftInput.AdjustPan, ParentActivity=typeof(RecordActivity))]
  class ScribbleActivity : AbstractActivity, IScribbleEditor
  {
    /// <summary>
    /// Keys for the instance state bundle that OnSaveInstanceState writes and LoadFromBundle reads.
    /// Each suffix names the type of the stored value.
    /// </summary>
    public class BundleKeys
    {
      public const string SelectedToolbarItemId_int = "SelectedToolbarItemId_int";
      public const string BottomSheetState_int = "BottomSheetState_int";
      public const string GridLinesVisible_bool = "GridLinesVisible_bool";
      public const string PenInstrument_PenScribbleInstrumentParcelable = "PenInstrument_PenScribbleInstrumentParcelable";
      public const string PinInstrument_PinScribbleInstrumentParcelable = "PinInstrument_PinScribbleInstrumentParcelable";
      public const string HighlighterInstrument_PenScribbleInstrumentParcelable = "HighlighterInstrument_PenScribbleInstrumentParcelable";
      public const string EraserInstrument_EraserScribbleInstrumentParcelable = "EraserInstrument_EraserScribbleInstrumentParcelable";
      public const string PinTextEditorController_Visible_bool = "PinTextEditorController_Visible_bool";
      public const string PinTextEditorController_Text_string = "PinTextEditorController_Text_string";
      public const string ScribbleView_Controller_UserInteractionEnabled_bool = "ScribbleView_Controller_UserInteractionEnabled_bool";
    }

    ScribbleEditorController m_controller;
    ScribbleView m_scribbleView;
    ActionToolbarManager m_toolbarManager;
    LinearLayout m_bottomSheet;
    BottomSheetBehavior m_bottomSheetBehaviour;

    ScribblePenToolbarController m_penToolbarController;
    /// <summary>
    /// Accent colour used to tint the selected tool icon, and the grid icon while grid lines are
    /// on.
    /// </summary>
    Color m_selectedIconColour;
    /// <summary>
    /// Menu id of the tool icon currently tinted. 0 means none, which
    /// ClearSelectedToolbarItemHighlight checks for.
    /// </summary>
    int m_selectedToolbarItemID;

    MenuItemAction m_penButtonAction;
    MenuItemAction m_highlighterButtonAction;
    MenuItemAction m_pinButtonAction;
    MenuItemAction m_eraserButtonAction;
    MenuItemAction m_gridButtonAction;
    MenuItemAction m_undoButtonAction;
    MenuItemAction m_redoButtonAction;

    PinTextEditorController m_pinTextEditor;
    /// <summary>
    /// Set once OnSaveInstanceState has run. OnDestroy passes it to the controller as
    /// DiscardPinTextOnCleanup, since the pin text has by then been stored in the bundle.
    /// </summary>
    bool m_pinTextEditorStateSaved;

#region IScribbleEditor Members
    public IScribbleView ScribbleView
    {
        get { return m_scribbleView; }
    }

    public IScribblePenToolbar InstrumentToolbar
    {
      get { return m_penToolbarController; }
    }

    public bool InstrumentToolbarVisible {
        // Only the fully expanded state counts as visible, so collapsed or dragging states read as
        // false. The setter only ever expands the sheet or hides it completely.
        get { return m_bottomSheetBehaviour.State == BottomSheetBehavior.StateExpanded; }
        set { m_bottomSheetBehaviour.State = value ? BottomSheetBehavior.StateExpanded : BottomSheetBehavior.StateHidden; }
    }

    public IFloatingEditText PinTextEditor
    {
        get { return m_pinTextEditor; }
    }
#endregion IScribbleEditor Members

    protected override void OnCreate(Bundle bundle)
    {
      base.OnCreate(bundle);

      SetContentView(Resource.Layout.scribble);

      var toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.scribbleToolbar);
      SetSupportActionBar(toolbar);
      SupportActionBar.SetDisplayHomeAsUpEnabled(true);

      m_scribbleView = FindViewById<ScribbleView>(Resource.Id.scribbleScribbleView);
      // ContextCompat.GetColor returns a packed ARGB int, which is wrapped here as an Android
      // Color.
      m_selectedIconColour = new Color(ContextCompat.GetColor(this, Resource.Color.colorAccent));
      m_bottomSheet = FindViewById<LinearLayout>(Resource.Id.scribbleBottomSheet);
      m_bottomSheetBehaviour = BottomSheetBehavior.From(m_bottomSheet);
      m_bottomSheetBehaviour.State = BottomSheetBehavior.StateHidden;

      m_penToolbarController = new ScribblePenToolbarController(m_bottomSheet);

      var pinTextEditorLayout = FindViewById<ViewGroup>(Resource.Id.scribblePinTextEditLayout);
      m_pinTextEditor = new PinTextEditorController(pinTextEditorLayout);

      // Created after the views and nested controllers because it receives this activity, whose
      // ScribbleView, InstrumentToolbar and PinTextEditor properties return those fields.
      m_controller = new ScribbleEditorController(this);

      // Needs m_controller, since each toolbar button is linked to one of its actions.
      InitToolbar();

      if (bundle != null)
      {
        // Runs only on re-creation. On a first launch no tool is selected here, and the sheet
        // stays hidden.
        LoadFromBundle(bundle);
      }
    }

    protected override void OnDestroy()
    {
      ClearSelectedToolbarItemHighlight();
      // Passes on whether state was saved, then detaches this activity from the controller and
      // clears the scribble view's scribble and slide, all before base teardown.
      m_controller.DiscardPinTextOnCleanup = m_pinTextEditorStateSaved;
      m_controller.ScribbleEditor = null;
      m_scribbleView.Controller.SetScribbleAndSlide(null, null);
      base.OnDestroy();
    }

    protected override void OnSaveInstanceState(Bundle outState)
    {
      // Stores 0 when no tool has been selected yet. On restore, 0 matches no case in
      // SelectMenuItemById, so nothing is re-selected.
      outState.PutInt(BundleKeys.SelectedToolbarItemId_int, m_selectedToolbarItemID);
      outState.PutInt(BundleKeys.BottomSheetState_int, m_bottomSheetBehaviour.State);

      // Each instrument is wrapped in its parcelable type. The highlighter goes through the pen
      // parcelable and is rewrapped in LoadFromBundle.
      outState.PutParcelable(BundleKeys.EraserInstrument_EraserScribbleInstrumentParcelable, 
        new EraserScribbleInstrumentParcelable(m_controller.EraserInstrument));

      outState.PutParcelable(BundleKeys.HighlighterInstrument_PenScribbleInstrumentParcelable, 
        new PenScribbleInstrumentParcelable(m_controller.HighlighterInstrument));

      outState.PutParcelable(BundleKeys.PenInstrument_PenScribbleInstrumentParcelable, 
        new PenScribbleInstrumentParcelable(m_controller.PenInstrument));

      outState.PutParcelable(BundleKeys.PinInstrument_PinScribbleInstrumentParcelable, 
        new PinScribbleInstrumentParcelable(m_controller.PinInstrument));

      outState.PutBoolean(BundleKeys.GridLinesVisible_bool, m_scribbleView.Controller.GridLinesVisible);

      outState.PutBoolean(BundleKeys.PinTextEditorController_Visible_bool, m_pinTextEditor.Visible);
      outState.PutString(BundleKeys.PinTextEditorController_Text_string, m_pinTextEditor.Text);

      outState.PutBoolean(BundleKeys.ScribbleView_Controller_UserInteractionEnabled_bool, ScribbleView.Controller.UserInteractionEnabled);

      m_pinTextEditorStateSaved = true;

      base.OnSaveInstanceState(outState);
    }

    // https://developer.android.com/guide/topics/ui/menus
    public override bool OnCreateOptionsMenu(IMenu menu)
    {
      // Undo and redo live in the action bar menu rather than the tool toolbar, so they are linked
      // here once that menu is inflated.
      MenuInflater.Inflate(Resource.Menu.scribblemenu, menu);

      var undoItem = menu.FindItem(Resource.Id.scribbleEditorMenuUndo);
      m_undoButtonAction = new MenuItemAction(undoItem);
      m_undoButtonAction.LinkedAction = m_controller.UndoButton;

      var redoItem = menu.FindItem(Resource.Id.scribbleEditorMenuRedo);
      m_redoButtonAction = new MenuItemAction(redoItem);
      m_redoButtonAction.LinkedAction = m_controller.RedoButton;

      return base.OnCreateOptionsMenu(menu);
    }

    void LoadFromBundle(Bundle bundle)
    {
      // These defaults, pen tool and hidden sheet, apply only when a key is missing from the
      // bundle.
      int selectedToolbarItemID = bundle.GetInt(BundleKeys.SelectedToolbarItemId_int, Resource.Id.scribbleMenuPen);
      var bottomSheetState = bundle.GetInt(BundleKeys.BottomSheetState_int, BottomSheetBehavior.StateHidden);

      var eraserParcelable = bundle.GetParcelable<EraserScribbleInstrumentParcelable>(
        BundleKeys.EraserInstrument_EraserScribbleInstrumentParcelable);
      // Expects a bundle written by OnSaveInstanceState, since each instrument parcel is read and
      // dereferenced directly.
      m_controller.EraserInstrument = (EraserScribbleInstrument)eraserParcelable.Instrument;

      var penParcel = bundle.GetParcelable<PenScribbleInstrumentParcelable>(BundleKeys.PenInstrument_PenScribbleInstrumentParcelable);
      m_controller.PenInstrument = (PenScribbleInstrument)penParcel.Instrument;

      // Saved through the pen parcelable type, so it comes back as a PenScribbleInstrument.
      var highlighterParcel = bundle.GetParcelable<PenScribbleInstrumentParcelable>(
        BundleKeys.HighlighterInstrument_PenScribbleInstrumentParcelable);
      // Apply the HighlighterInstrument wrapper class
      var highlighter = (PenScribbleInstrument)highlighterParcel.Instrument;
      m_controller.HighlighterInstrument = new HighlighterScribbleInstrument(highlighter);

      var pinParcel = bundle.GetParcelable<PinScribbleInstrumentParcelable>(BundleKeys.PinInstrument_PinScribbleInstrumentParcelable);
      m_controller.PinInstrument = (PinScribbleInstrument)pinParcel.Instrument;

      m_scribbleView.Controller.GridLinesVisible = bundle.GetBoolean(BundleKeys.GridLinesVisible_bool, false);

      // Runs after the instruments are restored, and uses the button actions built in InitToolbar,
      // so it must follow that call.
      SelectMenuItemById(selectedToolbarItemID);
      // Set after the tool selection, so this saved state is the last sheet state written during
      // restore.
      m_bottomSheetBehaviour.State = bottomSheetState;

      // Text is set before visibility, so the restored text is already in place when Visible shows
      // the editor and opens the keyboard.
      m_pinTextEditor.Text = bundle.GetString(BundleKeys.PinTextEditorController_Text_string);
      m_pinTextEditor.Visible = bundle.GetBoolean(BundleKeys.PinTextEditorController_Visible_bool);

      ScribbleView.Controller.UserInteractionEnabled = bundle.GetBoolean(BundleKeys.ScribbleView_Controller_UserInteractionEnabled_bool, false);
    }

    void InitToolbar()
    {
      var toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.scribbleActionToolbar);
      m_toolbarManager = new ActionToolbarManager(toolbar, Resource.Menu.scribbleactiontoolbar, MenuInflater);

      InitToolbarButton(Resource.Id.scribbleMenuPen, ref m_penButtonAction, m_controller.PenButton);
      InitToolbarButton(Resource.Id.scribbleMenuHighlighter, ref m_highlighterButtonAction, m_controller.HighlighterButton);
      InitToolbarButton(Resource.Id.scribbleMenuPin, ref m_pinButtonAction, m_controller.PinButton);
      InitToolbarButton(Resource.Id.scribbleMenuEraser, ref m_eraserButtonAction, m_controller.EraserButton);

      var gridItem = m_toolbarManager.Menu.FindItem(Resource.Id.scribbleMenuGrid);
      // Same mutate step as in InitToolbarButton, so later icon changes and filters affect only
      // this item.
      gridItem.SetIcon(gridItem.Icon.Mutate());
      m_gridButtonAction = new MenuItemAction(gridItem);
      // Unlike the tool buttons, the grid button swaps its icon on each change and takes no part
      // in the single-tool highlight.
      m_gridButtonAction.CheckedChanged += (sender, e) =>
      {
        UpdateGridButtonIcon();
      };
      m_gridButtonAction.LinkedAction = m_controller.GridButton;
    }

    /// <summary>
    /// Builds the MenuItemAction for one tool item, returns it through the ref parameter, and
    /// highlights that item whenever its checked state changes.
    /// </summary>
    void InitToolbarButton(int resId, ref MenuItemAction action, AbstractAction linkedAction)
    {
      var item = m_toolbarManager.Menu.FindItem(resId);
      // Mutate gives this icon its own drawable state, so the colour filters applied later tint
      // only this item.
      item.SetIcon(item.Icon.Mutate());
      action = new MenuItemAction(item);
      action.CheckedChanged += (sender, e) =>
      {
        // Fires on any checked change, not only when the item becomes checked, so the tool that
        // changed last holds the highlight.
        HighlightToolbarButton(resId);
      };
      action.LinkedAction = linkedAction;
    }

    /// <summary>
    /// Replays a tool selection by performing the matching button action. Any other id, including
    /// 0, does nothing.
    /// </summary>
    void SelectMenuItemById(int itemId)
    {
      switch (itemId)
      {
        case Resource.Id.scribbleMenuPen:
          m_penButtonAction.PerformAction();
          break;

        case Resource.Id.scribbleMenuHighlighter:
          m_highlighterButtonAction.PerformAction();
          break;

        case Resource.Id.scribbleMenuPin:
          m_pinButtonAction.PerformAction();
          break;

        case Resource.Id.scribbleMenuEraser:
          m_eraserButtonAction.PerformAction();
          break;

        case Resource.Id.scribbleMenuGrid:
          m_gridButtonAction.PerformAction();
          break;
      }
    }

    void HighlightToolbarButton(int itemId)
    {
      // Clear highlight from previous item
      ClearSelectedToolbarItemHighlight();

      // Highlight new item
      m_selectedToolbarItemID = itemId;
      var newMenuItem = m_toolbarManager.Menu.FindItem(itemId);
      // SrcAtop keeps the icon's shape and paints the accent colour over its opaque pixels.
      newMenuItem.Icon.SetColorFilter(new PorterDuffColorFilter(m_selectedIconColour, PorterDuff.Mode.SrcAtop));
    }

    void ClearSelectedToolbarItemHighlight()
    {
      // 0 is the field's default before any tool is selected. FindItem can return null for an id
      // that is not in the menu.
      if (m_selectedToolbarItemID != 0)
      {
        var previousMenuItem = m_toolbarManager.Menu.FindItem(m_selectedToolbarItemID);

        if (previousMenuItem != null)
        {
          previousMenuItem.Icon.ClearColorFilter();
        }
      }
    }

    void UpdateGridButtonIcon()
    {
      var menuItem = m_toolbarManager.Menu.FindItem(Resource.Id.scribbleMenuGrid);
      
      // SetIcon replaces the drawable, so the accent tint is reapplied to the filled icon, or
      // cleared from the outline icon, every time.
      if (m_scribbleView.Controller.GridLinesVisible)
      {
        menuItem.SetIcon(Resource.Drawable.gridptgreenaccfill_24x24);
        menuItem.Icon.SetColorFilter(new PorterDuffColorFilter(m_selectedIconColour, PorterDuff.Mode.SrcAtop));
      }
      else
      {
        menuItem.SetIcon(Resource.Drawable.gridptblueaccnofill_24x24);
        menuItem.Icon.ClearColorFilter();
      }
    }

    /// <summary>
    /// Adapts the bottom sheet's size slider and colour grid to IScribblePenToolbar. Slider and
    /// grid changes are turned into SizeChanged and SelectedColourChanged events.
    /// </summary>
    class ScribblePenToolbarController : IScribblePenToolbar
    {
      ViewGroup m_sizeLayout;
      AppCompatSeekBar m_sizeSlider;
      AndroidX.RecyclerView.Widget.RecyclerView m_colourPickerGrid;
      ColourPickerRecyclerAdapter m_colourPickerAdapter;
      System.Drawing.Color m_selectedColour;
      /// <summary>
      /// Null until Palette is set, and the adapter starts out with this null list.
      /// </summary>
      IList<System.Drawing.Color> m_palette;
      WeakReference m_weakContext;

      public event EventHandler SelectedColourChanged;
      public event EventHandler SizeChanged;

      public System.Drawing.Color SelectedColour 
      {
        get { return m_selectedColour; }
        set
        {
          // Setting the current colour again raises no event.
          if (value == m_selectedColour) 
          {
            return;
          }

          // Example: with palette [red, blue], setting green gives index -1, so red is selected.
          // SelectedColour then returns red, not green.
          int colourIndex = m_palette.IndexOf(value);

          // Colour isn't in the palette, default to the first one.
          if (colourIndex < 0)
          {
            colourIndex = 0;
          }

          m_selectedColour = m_palette[colourIndex];
          m_colourPickerAdapter.SelectedPosition = colourIndex;

          OnSelectedColourChanged();
        }
      }

      public float NormalisedSize 
      {
        // Slider progress maps to size by dividing by 100, so progress 35 reads as 0.35. The
        // setter truncates, so 0.357 becomes progress 35.
        get { return m_sizeSlider.Progress/100f; }
        set { m_sizeSlider.Progress = (int)(value * 100f); }
      }

      public bool ColourPickerVisible 
      {
        get { return m_colourPickerGrid.Visibility == ViewStates.Visible; }
        // Hidden parts use Gone, so they take no space in the sheet.
        set { m_colourPickerGrid.Visibility = value ? ViewStates.Visible : ViewStates.Gone; }
      }

      public bool SizeSliderVisible
      {
          get { return m_sizeLayout.Visibility == ViewStates.Visible; }
          set { m_sizeLayout.Visibility = value ? ViewStates.Visible : ViewStates.Gone; }
      }

      public IList<System.Drawing.Color> Palette 
      {
        get { return m_palette; }
        set 
        {
          // This is a reference check: assigning the same list instance again, even after its
          // contents changed, does not refresh the adapter. A new palette also leaves
          // SelectedColour unchanged.
          if (value == m_palette) 
          {
            return;
          }
          m_palette = value;
          m_colourPickerAdapter.Colours = m_palette;
        }
      }

      public ScribblePenToolbarController(ViewGroup toolbarLayout)
      {
        m_weakContext = new WeakReference(toolbarLayout.Context);

        // Size Slider
        m_sizeLayout = toolbarLayout.FindViewById<ViewGroup>(Resource.Id.scribbleSizeLayout);
        m_sizeSlider = m_sizeLayout.FindViewById<AppCompatSeekBar>(Resource.Id.scribbleSizeSlider);
        m_sizeSlider.ProgressChanged += SizeSlider_ProgressChanged;

        // Colour picker
        m_colourPickerGrid = toolbarLayout.FindViewById<AndroidX.RecyclerView.Widget.RecyclerView>(Resource.Id.scribbleColourPicker);
        m_colourPickerAdapter = new ColourPickerRecyclerAdapter(m_palette, AudioNote.Model.ColourKey.ColourType.Chunk, toolbarLayout.Context);
        m_colourPickerGrid.SetAdapter(m_colourPickerAdapter);
        m_colourPickerAdapter.SelectedPositionChanged += ColourPickerAdapter_SelectedPositionChanged;
        // Selects the first cell while Colours is still null. The change handler returns early in
        // that case, so no colour is set yet.
        m_colourPickerAdapter.SelectedPosition = 0;
      }

      void SizeSlider_ProgressChanged (object sender, SeekBar.ProgressChangedEventArgs e)
      {
        // Just passthrough to SizeChanged handlers
        SizeChanged?.Invoke(this, new EventArgs());
      }

      void ColourPickerAdapter_SelectedPositionChanged (object sender, EventArgs e)
      {
        // Guards the null palette left from construction time. Otherwise, the colour of the
        // selected cell becomes the current colour.
        if (m_colourPickerAdapter.Colours == null) 
        {
          return;
        }
        int selectedIndex = m_colourPickerAdapter.SelectedPosition;
        // Writes the field directly instead of going through the SelectedColour setter, so that
        // setter's equality check and palette lookup are skipped.
        m_selectedColour = m_colourPickerAdapter.Colours[selectedIndex];

        OnSelectedColourChanged();
      }

      void OnSelectedColourChanged() 
      {
        SelectedColourChanged?.Invoke(this, new EventArgs());
      }
    }

    /// <summary>
    /// Drives the floating pin text layout. Showing it focuses the text field and opens the
    /// keyboard, and either the IME Done action or the done button hides the keyboard and raises
    /// FinishedEditing.
    /// </summary>
    class PinTextEditorController : IFloatingEditText
    {
      ViewGroup m_editorLayout;
      ANEditText m_editText;
      AppCompatImageButton m_doneBtn;

      public event EventHandler FinishedEditing;

      public string Text {
          get { return m_editText.Text; }
          set { m_editText.Text = value; }
      }

      public bool Visible {
          get { return m_editorLayout.Visibility == ViewStates.Visible; }
          set { 
              // Hiding uses Invisible rather than Gone, so the layout keeps its space. Hiding does
              // not close the keyboard.
              m_editorLayout.Visibility = value ? ViewStates.Visible : ViewStates.Invisible; 
              // Reads Visible back after setting it, so the keyboard opens only on the visible
              // branch.
              if (Visible) {
                  ShowKeyboard(m_editText);
              }
          }
      }

      public PinTextEditorController (ViewGroup editorLayout)
      {
        m_editorLayout = editorLayout;
        m_editText = editorLayout.FindViewById<ANEditText>(Resource.Id.pinText);
        m_editText.EditorAction += PinEditText_EditorAction;

        m_doneBtn = editorLayout.FindViewById<AppCompatImageButton>(Resource.Id.pinTextDoneButton);
        // Mutated before tinting, so the grey filter does not reach other users of the same
        // drawable.
        m_doneBtn.Drawable.Mutate();
        var buttonColour = new Color(ContextCompat.GetColor (editorLayout.Context, Resource.Color.rui_gray_dark_400));
        m_doneBtn.Drawable.SetColorFilter(new PorterDuffColorFilter(buttonColour, PorterDuff.Mode.SrcAtop));
        m_doneBtn.Click += DoneBtn_Click;
      }

      InputMethodManager InputMethodManager 
      {
        get { return m_editText.Context.GetSystemService(Context.InputMethodService) as InputMethodManager; }
      }

      void ShowKeyboard(View view)
      {
        view.RequestFocus();
        // ShowFlags.Implicit marks the request as not made directly by the user.
        InputMethodManager.ShowSoftInput(view, ShowFlags.Implicit);
      }

      void HideKeyboard(View view)
      {
        InputMethodManager.HideSoftInputFromWindow(view.WindowToken, HideSoftInputFlags.None);
      }

      void PinEditText_EditorAction (object sender, TextView.EditorActionEventArgs e)
      {
        // Any other IME action is ignored.
        if (e.ActionId.Equals(ImeAction.Done)) {
            var editText = (ANEditText)sender;
            FinishEditing(editText);
        }
      }

      void FinishEditing(View sender)
      {
        HideKeyboard(sender);
        OnFinshedEditing();
      }

      void OnFinshedEditing() 
      {
        FinishedEditing?.Invoke(this, new EventArgs());
      }

      void DoneBtn_Click(object sender, System.EventArgs e)
      {
        // Passes the text field rather than the button, so the keyboard is hidden using the
        // field's window token.
        FinishEditing(m_editText);
      }
    }
  }
}
