/*
 * Sets configuration values, saves each, restarts inside a temp home and checks what a new
 * configuration reads back and which ini file holds each key. Saved values come back after the
 * restart. The local file holds the music volume and the roaming file holds the language, while
 * session values reach neither. A second test rebinds an input action through the rebinding menu
 * component and quits so the binding is saved. It then reads the binding back from the stored
 * action set after the restart.
 */
using System.IO;
using System.Linq;
using InControl;
using UnityEngine;
using Xunit;
using ZaldeLix.Persistence;

namespace UnityTests.Game
{
    /// <summary>
    /// FigmentConfiguration's settings kept through PersistenceManager's local, roaming and
    /// session storages.
    /// </summary>
    [Collection("game")]
    public class SettingsTests
    {
        [Fact]
        public void ConfigValues_PersistAcrossARestart_InTheirOwnStorage()
        {
            using (var home = new TempHome())
            {
                var config = new FigmentConfiguration();
                Assert.Equal(1f, config.VolumeMusic.Value);
                // The lower-case name reaches the same setting as VolumeMusic, so saving
                // VolumeMusic writes 0.25.
                config.GetConfig<float>("volumemusic").Value = 0.25f;
                config.VolumeMusic.Save();
                config.Language.Value = Language.German;
                config.Language.Save();
                config.GraphicsQuality.Value = 2f;
                config.GraphicsQuality.Save();
                config.CheatPiper.Value = true;
                config.CheatPiper.Save();

                TempHome.Restart();
                var reloaded = new FigmentConfiguration();

                Assert.Equal(0.25f, reloaded.VolumeMusic.Value);
                Assert.Equal(Language.German, reloaded.Language.Value);
                // The loaded value matches what was saved, so it is not reported as changed.
                Assert.False(reloaded.VolumeMusic.DiffersFromSavedValue);
                // A lookup with the wrong value type, or with an unknown name, gives null.
                Assert.Null(reloaded.GetConfig<int>("VolumeMusic"));
                Assert.Null(reloaded.GetConfig("NoSuchSetting"));
                string[] files = Directory.GetFiles(home.Root, "*.ini", SearchOption.AllDirectories);
                string local = File.ReadAllText(files.Single(f => f.EndsWith("Local.ini")));
                string roaming = File.ReadAllText(files.Single(f => f.EndsWith("Roaming.ini")));
                Assert.Contains("VolumeMusic", local);
                Assert.DoesNotContain("Language", local);
                Assert.Contains("German", roaming);
                // A default kept with writeDefaults off leaves no key; session values stay off disk.
                Assert.DoesNotContain("GraphicsQuality", local);
                Assert.DoesNotContain("CheatPiper", local + roaming);
                reloaded.CheatPiper.ResetToDefaultValue(save: true);
            }
        }

        [Fact]
        public void ReboundAction_IsSavedOnQuit_AndReadBackNextRun()
        {
            using (new TempHome())
            {
                PlayerLoopRunner.Reset();
                UnityPlayer.Activate(UnityPlayer.PlaceManagers());
                var entry = new GameObject("Rebind");
                // The object starts inactive so the menu's fields are all set before the component
                // is activated; activating the entry and running one frame lets it start with
                // them.
                entry.SetActive(false);
                var menu = entry.AddComponent<InputBindingMenuComponent>();
                menu.configName = "GameActionSet";
                // An action without key or mouse bindings, bound to a pad button: with no pad
                // attached, the entry looks up no hint text (the shipped source holds none).
                menu.actionName = "CONTROL_TAP";
                menu.dontChangeButtonText = true;
                menu.disableForPlatforms.platforms = new RuntimePlatform[0];
                menu.buttonHintPosition = entry.AddComponent<RectTransform>();
                UnityPlayer.Activate(entry);
                PlayerLoopRunner.RunFrame();
                PlayerAction tap = InputManager.GameAction.Tap;
                var button = new DeviceBindingSource(InputControlType.Action1);
                // As the listener reports a newly added binding.
                tap.AddBinding(button);
                tap.ListenOptions.OnBindingAdded(tap, button);
                // ApplyConfig puts the rebinding into the configuration, and quitting is what
                // saves it before the restart.
                menu.ApplyConfig();
                Application.Quit();

                TempHome.Restart();
                var bindings = new InputAction();
                // A fresh InputAction loaded from the stored action set must carry the pad button,
                // so the binding comes from the saved value rather than from the live action.
                bindings.Load(new FigmentConfiguration().GameActionSet.Value);
                Assert.True(bindings.Tap.HasBinding(button));
            }
        }
    }
}
