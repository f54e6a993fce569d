using System.Drawing;

using AudioNote.Model;
using AudioNote.Util;
using AudioNote.Util.Prefs;
using Xunit;

namespace AudioNote.Tests
{
	public class DocumentFileTests
	{
		[Fact]
		public void Preferences_SavedSettingAndColourTemplate_StandInAFreshInstance()
		{
			var prefs = new Preferences();
			prefs.Load();
			prefs.RecordSettings = AudioSettings.GetSettings("HQ");
			prefs.ZenrezaRec.HelpNotificationDismissed = true;
			ColourKey template = prefs.ColourTemplates[prefs.ColourTemplates.FindByName("Lecture")];
			template.ChunkColours[0] = new ColourKeyEntry(Color.Teal, "Key point");
			prefs.Save();

			var fresh = new Preferences();
			fresh.Load();

			Assert.Equal("HQ", fresh.RecordSettings.Id);
			Assert.True(fresh.ZenrezaRec.HelpNotificationDismissed);
			ColourKey read = fresh.ColourTemplates[fresh.ColourTemplates.FindByName("Lecture")];
			Assert.True(read.CompareTo(template, ColourKey.CompareFlags.Exact));
			Assert.Equal("Key point", read.ChunkColours[0].Label);
		}
	}
}
