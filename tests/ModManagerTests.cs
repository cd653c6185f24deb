/*
 * Runs the mod manager plugin as a game with BepInEx would, through the chainloader and engine
 * from the stubs, and checks both what it draws and what it writes to disk. A test copies plugin
 * .dlls into the plugins folder, calls Start to load the manager and every enabled plugin and run
 * one frame, then presses keys or queues clicks and reads the screen recorded after sixty more
 * frames. Config files are compared as text, so the assertions also pin the .cfg layout. Calling
 * Start a second time restarts the game over the same folders, which is how the tests check that a
 * choice survives a restart.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using UnityEngine;
using Xunit;

namespace InGameModManager.Tests
{
    /// <summary>
    /// Each test runs the plugin as a game with BepInEx does, in a fresh temporary game folder and
    /// a clean host; the stand-ins hold static state, so the tests run one at a time.
    /// </summary>
    public class ModManagerTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for every test, so each test gets its own folder, and Dispose
        /// deletes it with everything in it.
        /// </summary>
        readonly string _dir = Directory.CreateTempSubdirectory().FullName;
        string Plugins => Path.Combine(_dir, "plugins");
        string PcbDir => Path.Combine(Plugins, "VelviNia_Assets", "PCB_Backgrounds");
        /// <summary>
        /// The test assembly doubles as the plugin .dll copied in under various names; loaded, it
        /// adds one plugin, test.live, as the count of two in
        /// ListsLoadedAndDisabledPluginsButNotTheManagerOrOtherDlls shows.
        /// </summary>
        static readonly string TestAssembly = typeof(LiveMod).Assembly.Location;

        /// <summary>
        /// The paths must be set before any plugin is created, because every plugin's constructor
        /// reads Paths.ConfigPath to open its .cfg.
        /// </summary>
        public ModManagerTests()
        {
            Paths.PluginPath = Directory.CreateDirectory(Plugins).FullName;
            Paths.ConfigPath = Directory.CreateDirectory(Path.Combine(_dir, "config")).FullName;
        }

        public void Dispose()
        {
            // Engine and PluginInfos are static, so without this the next test would start with
            // this one's plugins and screen.
            Engine.Reset();
            Chainloader.PluginInfos.Clear();
            Directory.Delete(_dir, true);
        }

        void AddLiveMod() => File.Copy(TestAssembly, Path.Combine(Plugins, "LiveMod.dll"));

        /// <summary>
        /// JumpKeyCount comes first and begins with the bind's name; FlyKey holds no key name.
        /// </summary>
        void AddOfflineMod()
        {
            // The .disabled suffix keeps the file out of the chainloader's *.dll search, so this
            // plugin is listed but never loaded.
            File.Copy(TestAssembly, Path.Combine(Plugins, "OfflineMod.dll.disabled"));
            // BindButtonRewritesTheBindLineInAnUnloadedPluginsCfg expects JumpKey as the only bind
            // listed and JumpKeyCount = 3 unchanged after JumpKey is rebound.
            File.WriteAllText(CfgPath("test.offline"),
                "[General]\n\n# Setting type: Int32\nJumpKeyCount = 3\n\n[Keys]\n\n## Jump key\n# Setting type: KeyCode\n# Default value: J\n## Held to jump higher\nJumpKey = J\n\n# Setting type: KeyCode\nFlyKey = Banana\n");
        }

        string CfgPath(string guid) => Path.Combine(Paths.ConfigPath, guid + ".cfg");
        string Cfg(string guid = "com.cybevo.modmanager") => File.ReadAllText(CfgPath(guid));

        /// <summary>A game start, as the example does it: the manager, every enabled plugin .dll, one frame.</summary>
        static void Start()
        {
            // Clearing first lets a test call Start again as a game restart, so the manager's
            // ConfigFile reads what the last run saved.
            Engine.Reset();
            Chainloader.PluginInfos.Clear();
            // The manager is registered first, so a copy of its own .dll in the plugins folder is
            // skipped as a GUID already loaded; the location only has to be a path.
            Chainloader.LoadPlugin(typeof(ModManagerPlugin), Path.Combine(Paths.PluginPath, "InGameModManager.dll"));
            Chainloader.LoadPlugins();
            Engine.Step();
        }

        static List<string> Second()
        {
            // Sixty frames leave the menu animations time to finish; the screen returned is the
            // record of the last frame.
            for (int i = 0; i < 60; i++) Engine.Step();
            return Engine.Screen;
        }

        static List<string> Press(KeyCode key)
        {
            Engine.Press(key);
            return Second();
        }

        static List<string> Take(Request request)
        {
            Second();
            // Text is null for a slider request, hence the fallback in the failure message.
            Assert.True(request.Taken, "nothing on screen took " + (request.Text ?? "the slider"));
            return Engine.Screen;
        }

        static List<string> Click(string text) => Take(Engine.Click(text));

        /// <summary>
        /// The mod in the player window is the label just above the ◀◀ button; without that button
        /// IndexOf gives -1 and the indexer throws.
        /// </summary>
        static string Playing(List<string> screen) => screen[screen.IndexOf("button ◀◀") - 1];
        /// <summary>
        /// The board background is the line two above the manager settings heading, such as
        /// "texture 3x4" recorded by DrawTexture.
        /// </summary>
        static string Board(List<string> screen) => screen[screen.IndexOf("label НАСТРОЙКИ МЕНЕДЖЕРА") - 2];

        [Fact]
        public void StartWritesTheDefaultsCreatesTheAssetFoldersAndListsTheMods()
        {
            AddLiveMod();
            Start();
            Assert.True(Directory.Exists(PcbDir));
            // The whole General block is matched, so the layout that Bind and Save write is
            // checked too; ButtonColor has six hex digits and no '#', as ToHtmlStringRGB gives.
            Assert.Contains("[General]\n\n## Menu toggle key\n# Setting type: KeyCode\n# Default value: F8\nToggleMenuKey = F8\n", Cfg());
            Assert.Contains("Language = RU", Cfg());
            Assert.Contains("ButtonColor = 330F61", Cfg());
            Assert.Contains("label Live Mod v1.0.0", Press(KeyCode.F8));
        }

        [Fact]
        public void MenuKeyOpensTheFullViewAndClosesIt()
        {
            AddLiveMod();
            Start();
            // A closed menu records nothing, hence the empty screens; the key is read when the
            // config is bound, so the cfg edit takes effect only after the restart.
            Assert.Empty(Engine.Screen);
            List<string> screen = Press(KeyCode.F8);
            Assert.Contains("label VelviNia", screen);
            Assert.Contains("label Live Mod v1.0.0", screen);
            Assert.Equal("label Live Mod", Playing(screen));
            Assert.Contains("label НАСТРОЙКИ МЕНЕДЖЕРА", screen);
            Assert.Empty(Press(KeyCode.F8));
            Press(KeyCode.F8);
            Assert.Empty(Click("Закрыть [F8]"));

            File.WriteAllText(CfgPath("com.cybevo.modmanager"), Cfg().Replace("ToggleMenuKey = F8", "ToggleMenuKey = K"));
            Start();
            Assert.Empty(Press(KeyCode.F8));
            Assert.Contains("label VelviNia", Press(KeyCode.K));
        }

        [Fact]
        public void ListsLoadedAndDisabledPluginsButNotTheManagerOrOtherDlls()
        {
            AddLiveMod();
            AddOfflineMod();
            File.Copy(typeof(ModManagerPlugin).Assembly.Location, Path.Combine(Plugins, "InGameModManager.dll"));
            File.Copy(typeof(Engine).Assembly.Location, Path.Combine(Plugins, "NoPlugin.dll"));
            File.WriteAllText(Path.Combine(Plugins, "Broken.dll"), "no assembly");
            Start();
            Assert.Equal(Path.Combine(Plugins, "LiveMod.dll"), Chainloader.PluginInfos["test.live"].Location);
            // Of the five files only LiveMod.dll adds a plugin: the manager's copy is skipped by
            // its GUID, NoPlugin.dll adds none, Broken.dll fails to load and is logged, and the
            // .disabled file is never searched.
            Assert.Equal(2, Chainloader.PluginInfos.Count);
            // Names are deduplicated and sorted because one mod can appear in more than one place
            // on the screen.
            var mods = Press(KeyCode.F8).Where(l => l.StartsWith("label ") && l.Contains(" v")).Distinct().OrderBy(l => l);
            Assert.Equal(new[] { "label Live Mod v1.0.0", "label Offline Mod v2.0.0" }, mods);
        }

        [Fact]
        public void DiscButtonsChangeTheModInThePlayerWindowAndWrapRound()
        {
            AddLiveMod();
            AddOfflineMod();
            Start();
            string first = Playing(Press(KeyCode.F8));
            // With two mods, ◀◀ from the first lands on the last; each ▶▶ then alternates,
            // wrapping from the last to the first.
            string last = Playing(Click("◀◀"));
            Assert.NotEqual(first, last);
            Assert.Equal(first, Playing(Click("▶▶")));
            Assert.Equal(last, Playing(Click("▶▶")));
            Assert.Equal(first, Playing(Click("▶▶")));
        }

        [Fact]
        public void OnOffButtonAndBadgeRenameTheFileAndSetTheLiveEntry()
        {
            AddLiveMod();
            Start();
            Press(KeyCode.F8);
            // Enabled = false goes to test.live's own cfg; in the minimal view the same button
            // reads ВЫКЛ and turns the mod back on.
            List<string> screen = Click("■ ВКЛ");
            Assert.True(File.Exists(Path.Combine(Plugins, "LiveMod.dll.disabled")));
            Assert.False(File.Exists(Path.Combine(Plugins, "LiveMod.dll")));
            Assert.Contains("label ⚠ Перезапусти игру для .dll", screen);
            Assert.Contains("Enabled = false", Cfg("test.live"));

            Click("Минимализм");
            Click("ВЫКЛ");
            Assert.True(File.Exists(Path.Combine(Plugins, "LiveMod.dll")));
            Assert.Contains("Enabled = true", Cfg("test.live"));
        }

        [Fact]
        public void BindButtonThenAKeySetsALoadedPluginsEntryAndEscapeCancels()
        {
            AddLiveMod();
            Start();
            Press(KeyCode.F8);
            // While it waits for a key, the bind button shows a prompt: clicking the prompt
            // cancels, a key press binds and is saved at once, and Escape leaves the bind as it
            // was.
            Assert.Contains("button Жми...", Click("[K]"));
            Assert.Contains("button [K]", Click("Жми..."));
            Click("[K]");
            Assert.Contains("button [L]", Press(KeyCode.L));
            Assert.Contains("Hotkey = L", Cfg("test.live"));
            Click("[L]");
            Assert.Contains("button [L]", Press(KeyCode.Escape));

            Click("Минимализм");
            Assert.Contains("button ...", Click("[L]"));
            Press(KeyCode.M);
            Assert.Contains("Hotkey = M", Cfg("test.live"));
        }

        [Fact]
        public void BindButtonRewritesTheBindLineInAnUnloadedPluginsCfg()
        {
            AddOfflineMod();
            Start();
            List<string> screen = Press(KeyCode.F8);
            Assert.Equal(new[] { "label JumpKey", "button [J]" }, screen.Skip(screen.IndexOf("label Бинды мода:") + 1).Take(2));
            Assert.DoesNotContain("label FlyKey", screen);
            Click("[J]");
            Press(KeyCode.H);
            // The newlines around each line show that the whole JumpKey line was replaced and the
            // JumpKeyCount line was left as it was.
            Assert.Contains("\nJumpKey = H\n", Cfg("test.offline"));
            Assert.Contains("\nJumpKeyCount = 3\n", Cfg("test.offline"));
        }

        [Fact]
        public void LanguageButtonSwitchesTheTextsAndTheChoiceIsKept()
        {
            Start();
            Press(KeyCode.F8);
            List<string> screen = Click("Язык: Русский (RU)");
            Assert.Contains("label MANAGER SETTINGS", screen);
            Assert.Contains("label No mods", screen);
            Assert.Contains("Language = EN", Cfg());
            Start();
            Assert.Contains("button Language: English (EN)", Press(KeyCode.F8));
            Assert.Contains("label НАСТРОЙКИ МЕНЕДЖЕРА", Click("Language: English (EN)"));
        }

        [Fact]
        public void BoardButtonCyclesTheBackgroundsAndFallsBackForAFileThatIsNoImage()
        {
            Directory.CreateDirectory(PcbDir);
            File.Copy(Path.Combine(AppContext.BaseDirectory, "data", "board3x4.png"), Path.Combine(PcbDir, "a.png"));
            File.Copy(Path.Combine(AppContext.BaseDirectory, "data", "board5x6.png"), Path.Combine(PcbDir, "b.PNG"));
            // b.PNG shows that the extension check ignores case; c.jpg counts as a third
            // background but, being no image, is drawn like having none, as 2x2.
            File.WriteAllText(Path.Combine(PcbDir, "c.jpg"), "no image");
            Start();
            Assert.Equal("texture 2x2", Board(Press(KeyCode.F8)));
            // Each click moves on: default, 1/3 (a.png, 3x4), 2/3 (b.PNG, 5x6), 3/3 (c.jpg), then
            // back to the default, which saves an empty CustomPCB.
            Assert.Equal("texture 3x4", Board(Click("Фон платы: Стандарт (3)")));
            Assert.Contains("CustomPCB = a.png", Cfg());
            Assert.Equal("texture 5x6", Board(Click("Фон платы: 1/3")));
            Start();
            Assert.Equal("texture 5x6", Board(Press(KeyCode.F8)));
            Assert.Equal("texture 2x2", Board(Click("Фон платы: 2/3")));
            Assert.Contains("CustomPCB = c.jpg", Cfg());
            List<string> screen = Click("Фон платы: 3/3");
            Assert.Contains("button Фон платы: Стандарт (3)", screen);
            Assert.Contains("CustomPCB = \n", Cfg());
        }

        [Fact]
        public void MinimalismSwitchesToTheListViewAndMaximalismBack()
        {
            AddLiveMod();
            Start();
            Press(KeyCode.F8);
            List<string> screen = Click("Минимализм");
            // After the first two lines come the title, the switch back, then a row for the mod
            // with its on/off button and its bind.
            Assert.Equal(new[] { "label VelviNia (Minimal)", "button Максимализм", "label Live Mod v1.0.0", "button ВКЛ", "label Hotkey", "button [K]" }, screen.Skip(2).Take(6));
            Assert.DoesNotContain("label НАСТРОЙКИ МЕНЕДЖЕРА", screen);
            Assert.Contains("MinimalismMode = true", Cfg());
            Start();
            Assert.Contains("label VelviNia (Minimal)", Press(KeyCode.F8));
            screen = Click("Максимализм");
            Assert.Contains("label НАСТРОЙКИ МЕНЕДЖЕРА", screen);
            Assert.DoesNotContain("label VelviNia (Minimal)", screen);
            Assert.Contains("MinimalismMode = false", Cfg());
        }

        [Fact]
        public void ColourPanelSlidersSaveTheHexResetAndDoneAndAreReadBack()
        {
            Start();
            Press(KeyCode.F8);
            Assert.Contains("label НАСТРОЙКА ЦВЕТОВ ТЕКСТУР И КНОПОК", Click("Цвета: ОТКР."));
            Click("Кнопки");
            // Slider 1 at 1 sets the first channel to FF, so 330F61 becomes FF0F61.
            Take(Engine.Slide(1, 1f));
            Assert.Contains("ButtonColor = FF0F61", Cfg());
            Click("Сбросить цвета");
            Assert.Contains("ButtonColor = 330F61", Cfg());
            Click("Плата");
            // Slider 2 at 0.5 gives 0.5 × 255 = 127.5, which rounds to 128 = 0x80, so with the
            // other channels at FF the tint saves as FF80FF.
            Take(Engine.Slide(2, 0.5f));
            Assert.Contains("PcbTint = FF80FF", Cfg());
            Assert.DoesNotContain("label НАСТРОЙКА ЦВЕТОВ ТЕКСТУР И КНОПОК", Click("Готово"));

            Start();
            Press(KeyCode.F8);
            Click("Цвета: ОТКР.");
            List<string> screen = Click("Плата");
            // Read back after the restart, 0x80 / 255 ≈ 0.502 prints as 0.50.
            Assert.Equal(new[] { "slider 1.00", "slider 0.50", "slider 1.00" }, screen.Where(l => l.StartsWith("slider ")));
        }

        [Fact]
        public void WithUiAnimationsOffTheMenuOpensInOneFrameAndPassiveAnimsAreSaved()
        {
            Start();
            Press(KeyCode.F8);
            Assert.Contains("toggle [ ] Анимации UI", Click("Анимации UI"));
            Assert.Contains("Animations = false", Cfg());
            Assert.Contains("toggle [ ] Пассивные анимки", Click("Пассивные анимки"));
            Assert.Contains("PassiveAnimations = false", Cfg());
            Press(KeyCode.F8);
            Engine.Press(KeyCode.F8);
            // With UI animations off, one frame after the key press already shows the open menu.
            Engine.Step();
            Assert.Contains("label НАСТРОЙКИ МЕНЕДЖЕРА", Engine.Screen);
        }

        [Fact]
        public void RefreshListsAPluginDllAddedWhileTheMenuIsOpen()
        {
            Start();
            Assert.Contains("label Нет модов", Press(KeyCode.F8));
            File.Copy(TestAssembly, Path.Combine(Plugins, "Added.dll"));
            Assert.Contains("label Offline Mod v2.0.0", Click("Обновить"));
            // A second copy of the same .dll in a subfolder still leaves the mod listed after
            // refreshing.
            File.Copy(TestAssembly, Path.Combine(Directory.CreateDirectory(Path.Combine(Plugins, "Copy")).FullName, "Added.dll"));
            Click("Обновить");
            Assert.Contains("label Offline Mod v2.0.0", Click("Обновить"));
        }
    }
}
