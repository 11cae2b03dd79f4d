/*
 * Checks KRSettings against the registry. Each test deletes the printer's settings key so that the
 * next KRSettings writes the defaults, then saves values through UpdateAndSave and reads them back
 * through a fresh KRSettings. Some settings come back in another form than they were saved in, the
 * flush-key flag persists on its own, and unknown names are refused.
 */
using Xunit;
using Zebra.KR;
using Zebra.KR.Exceptions;

namespace Tests
{
    public class SettingsTests
    {
        public SettingsTests()
        {
            StandInRegistry.ResetSettings();
        }

        [Fact]
        public void WhatOneKRSettingsSavesTheNextReadsBack()
        {
            var settings = new KRSettings();
            // After the reset the eject length reads its default, 50.
            Assert.Equal("50", settings.GetSetting(KRSettings.EjectLength).Value());

            settings.UpdateAndSave(KRSettings.EjectLength, 77);
            settings.UpdateAndSave(KRSettings.Darkness, "5");

            var again = new KRSettings();
            Assert.Equal(77, again.GetSetting(KRSettings.EjectLength).NumericValue());
            Assert.Equal("5", again.GetSetting(KRSettings.Darkness).Value());
            // The key "7" reads the same value as Darkness.
            Assert.Equal("5", again.GetSetting("7").Value());
            Assert.Contains(KRSettings.PresenterMode, again.GetSettings().ToArray());
            Assert.Equal("LPT1:", again.DefaultPort);
            Assert.Contains("LPT1:", again.GetPorts());
        }

        [Fact]
        public void SpeedLoopLengthAndPresenterModeAreSavedInTheirRegistryForms()
        {
            var settings = new KRSettings();
            Assert.Equal("150", settings.GetSetting(KRSettings.Speed).Value());
            // The key "6" reads 120 while Speed reads 150, and after Speed is saved as 52 it reads
            // 150 instead.
            Assert.Equal("120", settings.GetSetting("6").Value());

            settings.UpdateAndSave(KRSettings.Speed, 52);
            settings.UpdateAndSave(KRSettings.PresenterLoopLength, "420");
            settings.UpdateAndSave(KRSettings.PresenterTimeout, "300");
            settings.UpdateAndSave(KRSettings.PresenterMode, "1");
            // The same instance gives back the saved timeout at once.
            Assert.Equal("300", settings.GetSetting(KRSettings.PresenterTimeout).Value());

            var again = new KRSettings();
            Assert.Equal("52", again.GetSetting(KRSettings.Speed).Value());
            Assert.Equal("150", again.GetSetting("6").Value());
            // A loop length saved as 420 reads back as 416 from the registry.
            Assert.Equal("416", again.GetSetting(KRSettings.PresenterLoopLength).Value());
            Assert.Equal("1", again.GetSetting(KRSettings.PresenterMode).Value());
            Assert.Equal("300", again.GetSetting(KRSettings.PresenterTimeout).Value());

            again.UpdateAndSave(KRSettings.PresenterTimeout, 250);
            again.UpdateAndSave(KRSettings.PresenterMode, 0);
            var third = new KRSettings();
            Assert.Equal("0", third.GetSetting(KRSettings.PresenterMode).Value());
            Assert.Equal("250", third.GetSetting(KRSettings.PresenterTimeout).Value());
        }

        [Fact]
        public void TheFlushKeyIsReadBackAndKeepsTheOtherSettings()
        {
            var settings = new KRSettings();
            settings.UpdateAndSave(KRSettings.EjectLength, 77);

            settings.UseRegFlushKey = true;
            Assert.True(settings.UseRegFlushKey);
            // Switching the flush key on leaves the saved eject length of 77 readable by a new
            // instance.
            Assert.Equal(77, new KRSettings().GetSetting(KRSettings.EjectLength).NumericValue());

            settings.UseRegFlushKey = false;
            // The flag persists: a new instance reads it as off.
            Assert.False(new KRSettings().UseRegFlushKey);
        }

        [Fact]
        public void AnUnknownSettingIsRefused()
        {
            var settings = new KRSettings();
            Assert.Throws<UnknownSettingException>(() => settings.GetSetting("Colour"));
            // Unknown names throw UnknownSettingException both when read and when saved.
            Assert.Throws<UnknownSettingException>(() => settings.UpdateAndSave("Colour", 1));
        }
    }
}
