/*
 * Lists the available recording quality settings, checks the one equal to the stored preference,
 * and saves a new choice the moment an item is tapped. A non-selectable footer under the list
 * describes the chosen settings and is rebuilt on each change.
 */
using Android.App;
using Android.OS;
using Android.Widget;
using AudioNote.Platform.Droid.Adapter;
using AudioNote.Util;

namespace AudioNote.Platform.Droid.Activities
{
  [Activity(Label = "@string/recQualityTitle", ParentActivity=typeof(SettingsActivity))]
  class RecordingQualityActivity : AbstractActivity
  {
    ListView m_qualityListView;
    RecQualityAdapter m_qualityAdapter;
    Android.Views.View m_footerView;
    TextView m_footerText1;
    TextView m_footerText2;
    
    protected override void OnCreate(Bundle bundle)
    {
      base.OnCreate(bundle);

      SetContentView(Resource.Layout.recquality);

      m_qualityListView = FindViewById<ListView>(Resource.Id.recQualityListView);
      m_qualityListView.ChoiceMode = ChoiceMode.Single;
      m_qualityAdapter = new RecQualityAdapter(LayoutInflater);

      // Stays -1 when no adapter entry equals the current preference. In that case no row is
      // checked and no footer appears until the user taps a row.
      int selectedIndex = -1;
      for (int i = 0, size = m_qualityAdapter.Count; i < size; i++)
      {
        var recordSettings = m_qualityAdapter.GetData(i);
        // Uses ==, so whether a row matches depends on how AudioSettings defines equality.
        if (recordSettings == Preferences.SharedInstance.RecordSettings)
        {
          selectedIndex = i;
          UpdateFooter(recordSettings);
          break;
        }
      }
      m_qualityListView.Adapter = m_qualityAdapter;
      if (selectedIndex >= 0)
      {
        m_qualityListView.SetItemChecked(selectedIndex, true);
      }

      m_qualityListView.ItemClick += (sender, e) =>
      {
        var selectedSettings = m_qualityAdapter.GetData(e.Position);
        // Written straight to the shared preferences, with no confirm step.
        Preferences.SharedInstance.RecordSettings = selectedSettings;
        UpdateFooter(selectedSettings);
      };
    }

    void UpdateFooter(AudioSettings selectedSettings)
    {
      // The first call inflates the footer and looks up its text views. Later calls remove the
      // existing footer first, so the list never holds two copies.
      if (m_footerView != null)
      {
         m_qualityListView.RemoveFooterView(m_footerView);
      }
      else
      {
        m_footerView = LayoutInflater.Inflate(Resource.Layout.recquality_footer, m_qualityListView, false);
        m_footerText1 = m_footerView.FindViewById<TextView>(Resource.Id.recQualityFooterText1);
        m_footerText2 = m_footerView.FindViewById<TextView>(Resource.Id.recQualityFooterText2);
        m_footerView.Clickable = false;
      }
      
      string fmtStr = Resources.GetString(SelletorStrings.RecQualityFooterText);

      // Example: 44100 Hz becomes 44.1 and 128000 bps becomes 128. Bitrate uses integer division,
      // so 96500 shows as 96.
      float sampleRate = selectedSettings.SampleRate / 1000f;
      int bitrate = selectedSettings.Bitrate / 1000;
      string footerText1 = string.Format(fmtStr, selectedSettings.Description, sampleRate, selectedSettings.Channels, bitrate);
      m_footerText1.Text = footerText1;

      string footerText2 = string.Format(Resources.GetString(SelletorStrings.RecQualityFooterText2), selectedSettings.MegabytesPerHour);
      m_footerText2.Text = footerText2;

      // Passing isSelectable false keeps the footer from being chosen as a list item.
      m_qualityListView.AddFooterView(m_footerView, null, false);
    }
  }
}
