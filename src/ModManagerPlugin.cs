/*
 * Lists the plugin DLLs under the BepInEx plugin folder in game and lets the player enable or
 * disable each one by renaming it between .dll and .dll.disabled, and rebind its KeyCode settings.
 * Update moves every 0..1 animation value toward a target each frame, and it handles the menu key
 * and key capture. OnGUI only reads those values to draw either an animated record-player layout
 * or a plain scrolling list. RefreshModList rebuilds the shared _mods list from disk and
 * Chainloader.PluginInfos, and the toggle and rebind handlers change those ModItem and BindItem
 * objects in place. Colors and options persist through BepInEx config entries that Awake binds
 * before anything else runs.
 */
using System;
using System.IO;
using System.Linq;
using System.Diagnostics;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using Mono.Cecil;
using UnityEngine;

namespace InGameModManager
{
    /// <summary>
    /// RefreshModList skips any file whose name starts with this plugin's name or
    /// "InGameModManager", so the manager does not list its own DLL.
    /// </summary>
    [BepInPlugin("com.cybevo.modmanager", "VelviNia", "3.2.1")]
    public class ModManagerPlugin : BaseUnityPlugin
    {
        // ==================== КОНФИГУРАЦИЯ И ЛОКАЛИЗАЦИЯ ====================
        private ConfigEntry<KeyCode> _toggleKey;
        /// <summary>
        /// IsEn tests only for "EN", case-insensitively, so any other stored value, including a
        /// typo, gives the Russian text.
        /// </summary>
        private ConfigEntry<string> _language;       // "RU" или "EN"
        private ConfigEntry<bool> _animationsEnabled;
        private ConfigEntry<bool> _passiveAnimEnabled;
        /// <summary>
        /// Picks which of the two layouts gets target 1 in Update. Flipping it animates one layout
        /// out and the other in.
        /// </summary>
        private ConfigEntry<bool> _minimalismMode;
        /// <summary>
        /// Holds a bare file name, not a path. ReloadPcbList matches it case-insensitively against
        /// the folder contents, and a name with no match falls back to the default board.
        /// </summary>
        private ConfigEntry<string> _selectedPcbFile;

        // Конфиги отдельных цветов для сохранения в cfg
        private ConfigEntry<string> _hexDrip, _hexDisc, _hexArm, _hexPcb, _hexButtons;
        /// <summary>
        /// Tints are applied through GUI.color when each texture is drawn. LoadSavedColors
        /// overwrites them only when the stored hex parses.
        /// </summary>
        private Color _colDrip = Color.white, _colDisc = Color.white, _colArm = Color.white, _colPcb = Color.white;
        private Color _colButtons = new Color(0.2f, 0.06f, 0.38f, 1f); // Глубокий фиолетовый
        
        // Состояние аккордеона сворачиваемой палитры цветов
        private int _colorTargetTab = 0;
        /// <summary>
        /// This is only the player's request. Update also requires the full layout to be more than
        /// 75% open before the panel's animation target becomes 1.
        /// </summary>
        private bool _colorPanelOpen = false;
        private float _colorPanelAnim = 0f;

        /// <summary>
        /// Holds full paths sorted by path. _currentPcbIdx indexes this list, and -1 means the
        /// built-in or pcb.png board.
        /// </summary>
        private List<string> _pcbFiles = new List<string>();
        private int _currentPcbIdx = -1;

        // ==================== СОСТОЯНИЕ ====================
        private bool _isOpen;
        /// <summary>
        /// Opening progress of the full layout, from 0 to 1. DrawMaximalistUI splits it into
        /// overlapping stages for each part.
        /// </summary>
        private float _openAnim;
        private float _minAnim;
        /// <summary>
        /// Only ever set to true here, so the warning stays up for the rest of the session after
        /// the first successful rename.
        /// </summary>
        private bool _restartRequired;
        /// <summary>
        /// StepDisc changes this without wrapping, and every reader wraps it with ((i % n) + n) %
        /// n. For example, -1 with 4 mods gives 3. Leaving it unwrapped lets _visualWheelPos ease
        /// one step across the end of the list instead of spinning back through every mod.
        /// </summary>
        private int _selectedIndex;
        /// <summary>
        /// Eased copy of _selectedIndex. The disc angle and the choice of visible segments use this
        /// value, so the wheel turns smoothly.
        /// </summary>
        private float _visualWheelPos;

        private Vector2 _minScrollPos;
        private float _bindsSlideAnim;
        /// <summary>
        /// Keeps the drawer's content while it slides out after the selection moves to a mod with
        /// no binds. Update clears it once the slide reaches zero.
        /// </summary>
        private ModItem _lastBindsMod;
        /// <summary>
        /// While this is non-null, Update only waits for a key. The menu key and all animations are
        /// suspended until capture ends.
        /// </summary>
        private BindItem _listeningBind;

        private List<ModItem> _mods = new List<ModItem>();

        // АССЕТЫ
        private string _assetsDir, _pcbBgDir;
        private Texture2D _texDrip, _texDisc, _texArm, _texDefaultPcb, _texCustomPcb, _texWhite;
        private Texture2D _texSolidBtn, _texSolidBtnHover, _texSolidRed;
        /// <summary>
        /// Three random crack variants. Each mod uses the one at modIdx % 3.
        /// </summary>
        private Texture2D[] _crackTextures;

        // СТИЛИ (Единый монохромный фон для всех кнопок)
        private GUIStyle _solidBtnStyle, _redBtnStyle;
        private GUIStyle _rightHeaderStyle, _discLabelStyle;

        /// <summary>
        /// A bind is either live, through LiveEntry for a loaded plugin, or offline, through
        /// CfgFilePath for a plugin that is not loaded. ApplyKeyBindChange picks the path by which
        /// one is set.
        /// </summary>
        private class BindItem
        {
            public string KeyName;
            public KeyCode CurrentValue;
            public ConfigEntry<KeyCode> LiveEntry;
            public string CfgFilePath;
        }

        private class ModItem
        {
            /// <summary>
            /// FullPath and FileName follow the file on disk, including any .disabled suffix.
            /// ToggleModFile updates both after each rename.
            /// </summary>
            public string Guid, FileName, FullPath, DisplayName, Version;
            public bool IsFileEnabled;
            /// <summary>
            /// 0..1 progress of the crack overlay drawn under this mod's disc segment.
            /// </summary>
            public float CrackAnim;
            /// <summary>
            /// Null when no loaded plugin's Location matches this file. Its bindings then come from
            /// the cfg file instead.
            /// </summary>
            public BaseUnityPlugin LoadedInstance;
            /// <summary>
            /// The loaded plugin's bool "Enabled" entry, if it has one. ToggleModFile sets it too,
            /// so the plugin can react without a restart.
            /// </summary>
            public ConfigEntry<bool> LiveToggleConfig;
            public List<BindItem> KeyBinds = new List<BindItem>();
        }

        private bool IsEn => string.Equals(_language.Value, "EN", StringComparison.OrdinalIgnoreCase);
        private string T(string ru, string en) => IsEn ? en : ru;

        /// <summary>
        /// A 2x2 texture filled with one color. GUI.DrawTexture stretches it to any rect, and
        /// GUI.color tints it. That is how panels and bars get their colors from _texWhite.
        /// </summary>
        private Texture2D MakeSolidTex(Color c)
        {
            Texture2D t = new Texture2D(2, 2);
            t.SetPixels(new Color[] { c, c, c, c });
            t.Apply();
            return t;
        }

        /// <summary>
        /// Order matters here. Saved colors are loaded before the button textures are built, and
        /// _texSolidBtn must exist before it serves as the fallback for a missing drip.png or
        /// pcb.png.
        /// </summary>
        private void Awake()
        {
            _toggleKey = Config.Bind("General", "ToggleMenuKey", KeyCode.F8, "Menu toggle key");
            _language = Config.Bind("Appearance", "Language", "RU", "Interface language (RU / EN)");
            _animationsEnabled = Config.Bind("Appearance", "Animations", true, "Enable UI open/close animations");
            _passiveAnimEnabled = Config.Bind("Appearance", "PassiveAnimations", true, "Enable subtle disc/arm/PCB idle motion");
            _minimalismMode = Config.Bind("Appearance", "MinimalismMode", false, "Switch to clean minimalist UI");
            _selectedPcbFile = Config.Bind("Appearance", "CustomPCB", "", "Custom PCB background filename");

            // Биндинг HEX-цветов для сохранения состояния
            _hexDrip = Config.Bind("Colors", "DripTint", "FFFFFF", "Drip tint hex");
            _hexDisc = Config.Bind("Colors", "DiscTint", "FFFFFF", "Disc tint hex");
            _hexArm = Config.Bind("Colors", "ArmTint", "FFFFFF", "Arm tint hex");
            _hexPcb = Config.Bind("Colors", "PcbTint", "FFFFFF", "PCB tint hex");
            _hexButtons = Config.Bind("Colors", "ButtonColor", "330F61", "Buttons color hex");
            
            LoadSavedColors();

            _assetsDir = Path.Combine(Paths.PluginPath, "VelviNia_Assets");
            _pcbBgDir = Path.Combine(_assetsDir, "PCB_Backgrounds");
            // CreateDirectory does nothing when the folder already exists, so this only ensures
            // the user has a place to drop art and PCB backgrounds.
            Directory.CreateDirectory(_assetsDir);
            Directory.CreateDirectory(_pcbBgDir);

            _texWhite = MakeSolidTex(Color.white);
            RebuildButtonTextures();

            _texDrip = TryLoadPng(Path.Combine(_assetsDir, "drip.png")) ?? _texSolidBtn;
            _texDisc = TryLoadPng(Path.Combine(_assetsDir, "disc.png")) ?? _texWhite;
            _texArm = TryLoadPng(Path.Combine(_assetsDir, "arm.png")) ?? _texWhite;
            _texDefaultPcb = TryLoadPng(Path.Combine(_assetsDir, "pcb.png")) ?? _texSolidBtn;

            // Fixed seeds give the same three cracks on every launch. The 140x150 size matches the
            // crack box that DrawMaximalistUI draws into.
            _crackTextures = new Texture2D[]
            {
                GenerateCrackTexture(140, 150, 11),
                GenerateCrackTexture(140, 150, 27),
                GenerateCrackTexture(140, 150, 43)
            };

            // Restores the custom board saved in CustomPCB, if that file is still in the folder.
            ReloadPcbList();
            Logger.LogInfo($"VelviNia v3.2.1 loaded! Press {_toggleKey.Value}.");
        }

        /// <summary>
        /// The list is built once at start, and again each time the menu is opened or Refresh is
        /// pressed.
        /// </summary>
        private void Start() { RefreshModList(); }

        /// <summary>
        /// The "#" is added because TryParseHtmlString expects HTML color syntax. A six-digit value
        /// such as "330F61" gives alpha 1, and an unparsable value keeps the field's default.
        /// </summary>
        private void LoadSavedColors()
        {
            if (ColorUtility.TryParseHtmlString("#" + _hexDrip.Value, out Color d)) _colDrip = d;
            if (ColorUtility.TryParseHtmlString("#" + _hexDisc.Value, out Color di)) _colDisc = di;
            if (ColorUtility.TryParseHtmlString("#" + _hexArm.Value, out Color a)) _colArm = a;
            if (ColorUtility.TryParseHtmlString("#" + _hexPcb.Value, out Color p)) _colPcb = p;
            if (ColorUtility.TryParseHtmlString("#" + _hexButtons.Value, out Color btn)) _colButtons = btn;
        }

        /// <summary>
        /// Stores RGB only, so alpha is not persisted. It rebuilds the button textures so the new
        /// button color shows on the next OnGUI.
        /// </summary>
        private void SaveAllColors()
        {
            _hexDrip.Value = ColorUtility.ToHtmlStringRGB(_colDrip);
            _hexDisc.Value = ColorUtility.ToHtmlStringRGB(_colDisc);
            _hexArm.Value = ColorUtility.ToHtmlStringRGB(_colArm);
            _hexPcb.Value = ColorUtility.ToHtmlStringRGB(_colPcb);
            _hexButtons.Value = ColorUtility.ToHtmlStringRGB(_colButtons);
            RebuildButtonTextures();
        }

        /// <summary>
        /// Setting _solidBtnStyle to null makes EnsureStyles rebuild every style with the new
        /// textures on the next OnGUI. The hover color moves 22% toward white. For example, a red
        /// channel of 0.2 becomes 0.2 + 0.8 * 0.22 = 0.376.
        /// </summary>
        private void RebuildButtonTextures()
        {
            _colButtons.a = 1f;
            _texSolidBtn = MakeSolidTex(_colButtons);
            Color hover = Color.Lerp(_colButtons, Color.white, 0.22f);
            hover.a = 1f;
            _texSolidBtnHover = MakeSolidTex(hover);
            _texSolidRed = MakeSolidTex(new Color(0.68f, 0.14f, 0.24f, 1f));
            _solidBtnStyle = null;
        }

        /// <summary>
        /// Styles copy GUI.skin, which Unity only provides during OnGUI, so they are built lazily
        /// from there. A null _solidBtnStyle stands for all four styles needing a rebuild.
        /// </summary>
        private void EnsureStyles()
        {
            if (_solidBtnStyle != null) return;

            _solidBtnStyle = new GUIStyle(GUI.skin.button);
            _solidBtnStyle.normal.background = _texSolidBtn;
            _solidBtnStyle.hover.background = _texSolidBtnHover;
            _solidBtnStyle.active.background = _texSolidBtnHover;
            _solidBtnStyle.normal.textColor = Color.white;
            _solidBtnStyle.hover.textColor = new Color(1f, 0.88f, 0.25f);
            _solidBtnStyle.fontSize = 11;
            _solidBtnStyle.fontStyle = FontStyle.Bold;

            // Copies the whole solid style, hover textures included, and then replaces only the
            // normal background with red.
            _redBtnStyle = new GUIStyle(_solidBtnStyle);
            _redBtnStyle.normal.background = _texSolidRed;
            
            _rightHeaderStyle = new GUIStyle(GUI.skin.label);
            _rightHeaderStyle.alignment = TextAnchor.UpperRight;
            _rightHeaderStyle.richText = true;

            _discLabelStyle = new GUIStyle(GUI.skin.label);
            _discLabelStyle.alignment = TextAnchor.UpperCenter;
            _discLabelStyle.richText = true;
        }

        /// <summary>
        /// Returns null when the file is missing, cannot be read, or does not decode. LoadImage
        /// resizes the 2x2 placeholder to the image's real size and also accepts JPEG, which the
        /// PCB folder allows.
        /// </summary>
        private Texture2D TryLoadPng(string path)
        {
            if (File.Exists(path))
            {
                try
                {
                    Texture2D t = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                    if (ImageConversion.LoadImage(t, File.ReadAllBytes(path))) return t;
                }
                catch { }
            }
            return null;
        }

        /// <summary>
        /// Draws one crack as a random walk on a transparent buffer. new Color32[] starts with
        /// every pixel at alpha 0, and the walk branches recursively. Pixels outside a circle
        /// matching the disc are dropped. Unity orders pixel rows from bottom to top, so a texture
        /// y of 14 is near the bottom edge.
        /// </summary>
        private Texture2D GenerateCrackTexture(int w, int h, int seed)
        {
            Texture2D t = new Texture2D(w, h, TextureFormat.RGBA32, false);
            Color32[] cols = new Color32[w * h];
            Color32 crackCore = new Color32(38, 12, 72, 235);
            Color32 crackRim = new Color32(255, 235, 140, 140);
            System.Random rng = new System.Random(seed);

            // dy is the distance from the disc center. The crack box's top row sits 84 px below
            // the center, so row py lies 84 + (h - 1 - py) below it. The 232 radius keeps cracks
            // just inside the 490 px disc, whose radius is 245. The bottom row (dy = 233) is
            // always excluded.
            bool InsideDiscCircle(int px, int py)
            {
                float dx = px - w * 0.5f;
                float dy = (84f + (h - 1 - py));
                return (dx * dx + dy * dy) <= (232f * 232f);
            }

            // Each step moves one pixel along the current angle and stamps a filled circle. The
            // width tapers to 40% by the end. At the first step of the main bolt, curW = 1.9, so r
            // = ceil(1.9) + 1 = 3 and a 7x7 neighborhood is tested.
            void DrawBolt(float sx, float sy, float angle, float len, float width, int depth)
            {
                float cx = sx, cy = sy;
                // The main bolt gets len = 150 * 0.78 = 117, so it takes 117 steps. The floor of 4
                // only matters for very short branches.
                int steps = Mathf.Max(4, (int)len);
                
                for (int i = 0; i < steps; i++)
                {
                    // NextDouble() - 0.5 lies in [-0.5, 0.5), so each step turns by less than 0.2
                    // radians either way.
                    angle += (float)(rng.NextDouble() - 0.5) * 0.4f;
                    cx += Mathf.Cos(angle);
                    cy += Mathf.Sin(angle);

                    int xc = Mathf.RoundToInt(cx);
                    int yc = Mathf.RoundToInt(cy);
                    
                    float curW = width * (1f - (i / (float)steps) * 0.6f);
                    int r = Mathf.CeilToInt(curW) + 1;

                    for (int oy = -r; oy <= r; oy++)
                    {
                        for (int ox = -r; ox <= r; ox++)
                        {
                            int txx = xc + ox, tyy = yc + oy;
                            if (txx >= 0 && txx < w && tyy >= 0 && tyy < h && InsideDiscCircle(txx, tyy))
                            {
                                float dist = Mathf.Sqrt(ox * ox + oy * oy);
                                // A core pixel overwrites anything below it. A rim pixel, within
                                // 1.1 px outside the core, is only written where the buffer is
                                // still transparent, so a rim never covers earlier core or rim.
                                if (dist <= curW) cols[tyy * w + txx] = crackCore;
                                else if (dist <= curW + 1.1f && cols[tyy * w + txx].a == 0) cols[tyy * w + txx] = crackRim;
                            }
                        }
                    }

                    // Branches may start at steps 15, 30 and so on, since i > 8 rules out step 0.
                    // Each gets a 75% chance, turns about 30 degrees either way, and has half the
                    // length and 65% of the width. The main bolt has 7 chances, each branch of 58
                    // steps has 3, and depth stops the recursion after two levels.
                    if (depth > 0 && i > 8 && i % 15 == 0 && rng.NextDouble() < 0.75)
                    {
                        DrawBolt(cx, cy, angle + (rng.Next(0, 2) == 0 ? 0.52f : -0.52f), len * 0.5f, width * 0.65f, depth - 1);
                    }
                }
            }

            // Starts within 10 px either side of center (Next's upper bound is exclusive) and
            // heads straight up the texture, toward the disc center.
            DrawBolt(w * 0.5f + rng.Next(-10, 11), 14f, Mathf.PI * 0.5f, h * 0.78f, 1.9f, 2);
            t.SetPixels32(cols);
            t.Apply();
            return t;
        }

        /// <summary>
        /// Rescans the folder, keeping only .png, .jpg and .jpeg in any letter case. The old custom
        /// texture is destroyed before the saved file name is looked up again, so each call leaves
        /// at most one custom texture loaded.
        /// </summary>
        private void ReloadPcbList()
        {
            string[] exts = new[] { ".png", ".jpg", ".jpeg" };
            _pcbFiles = Directory.Exists(_pcbBgDir)
                ? Directory.GetFiles(_pcbBgDir).Where(f => exts.Contains(Path.GetExtension(f).ToLowerInvariant())).OrderBy(f => f).ToList()
                : new List<string>();

            if (_texCustomPcb != null) Destroy(_texCustomPcb);
            int found = _pcbFiles.FindIndex(f => string.Equals(Path.GetFileName(f), _selectedPcbFile.Value, StringComparison.OrdinalIgnoreCase));
            if (found >= 0) { _currentPcbIdx = found; _texCustomPcb = TryLoadPng(_pcbFiles[found]); }
            else { _currentPcbIdx = -1; _texCustomPcb = null; }
        }

        /// <summary>
        /// Cycles through default, then each file in sorted order, then back to default. With 2
        /// files the index goes -1 → 0 → 1 → -1. It rescans first, so newly added files join the
        /// cycle, and an empty folder leaves everything as ReloadPcbList set it.
        /// </summary>
        private void CyclePcbBackground()
        {
            ReloadPcbList();
            if (_pcbFiles.Count == 0) return;

            // ReloadPcbList just loaded the current file's texture. It is freed here before the
            // next one is loaded.
            if (_texCustomPcb != null) Destroy(_texCustomPcb);
            _currentPcbIdx++;
            if (_currentPcbIdx >= _pcbFiles.Count)
            {
                _currentPcbIdx = -1; _selectedPcbFile.Value = ""; _texCustomPcb = null;
            }
            else
            {
                _selectedPcbFile.Value = Path.GetFileName(_pcbFiles[_currentPcbIdx]);
                _texCustomPcb = TryLoadPng(_pcbFiles[_currentPcbIdx]);
            }
        }

        /// <summary>
        /// Key capture takes priority, then the menu key, then the animation targets. All rates use
        /// unscaledDeltaTime, so the menu still animates when the game sets timeScale to 0. With
        /// animations off, every value snaps straight to its target.
        /// </summary>
        private void Update()
        {
            if (_listeningBind != null)
            {
                if (Input.anyKeyDown)
                {
                    // The first key found down this frame wins. Escape only cancels capture
                    // without changing the bind. Mouse buttons are skipped, as a click belongs to
                    // the GUI. Any other key, the menu key included, becomes the new binding.
                    foreach (KeyCode k in Enum.GetValues(typeof(KeyCode)))
                    {
                        if (k != KeyCode.None && (k < KeyCode.Mouse0 || k > KeyCode.Mouse6) && Input.GetKeyDown(k))
                        {
                            if (k != KeyCode.Escape) ApplyKeyBindChange(_listeningBind, k);
                            _listeningBind = null;
                            break;
                        }
                    }
                }
                // Returning here also freezes every animation for as long as capture lasts.
                return;
            }

            if (Input.GetKeyDown(_toggleKey.Value))
            {
                _isOpen = !_isOpen;
                // Opening re-scans the plugins and frees the cursor. Closing leaves the cursor as
                // it is.
                if (_isOpen) { RefreshModList(); Cursor.visible = true; Cursor.lockState = CursorLockMode.None; }
            }

            bool animOn = _animationsEnabled.Value;
            float tOpen = _isOpen && !_minimalismMode.Value ? 1f : 0f;
            // At 1.9 per second, a full open or close of the full layout takes about 0.53 s. The
            // minimal layout's rate of 2.8 gives about 0.36 s.
            _openAnim = !animOn ? tOpen : Mathf.MoveTowards(_openAnim, tOpen, Time.unscaledDeltaTime * 1.9f);

            float tMin = _isOpen && _minimalismMode.Value ? 1f : 0f;
            _minAnim = !animOn ? tMin : Mathf.MoveTowards(_minAnim, tMin, Time.unscaledDeltaTime * 2.8f);

            // Аниматор сворачиваемой палитры цветов
            float tColor = _isOpen && !_minimalismMode.Value && _colorPanelOpen && _openAnim > 0.75f ? 1f : 0f;
            // The panel's target drops to 0 as soon as the full layout falls to 75% or below, so
            // it closes with the menu or on a switch to minimalism.
            _colorPanelAnim = !animOn ? tColor : Mathf.MoveTowards(_colorPanelAnim, tColor, Time.unscaledDeltaTime * 4.5f);

            // A frame-rate-dependent ease. At 60 fps, t ≈ 9.5/60 ≈ 0.16, so each frame covers
            // about 16% of the remaining gap. Lerp clamps t at 1 when frames are long.
            _visualWheelPos = !animOn ? _selectedIndex : Mathf.Lerp(_visualWheelPos, _selectedIndex, Time.unscaledDeltaTime * 9.5f);

            for (int i = 0; i < _mods.Count; i++)
            {
                // Cracks grow on enabled mods only once the menu is more than 25% open, and
                // retract while it closes, so each opening replays them. The rate of 7.2 gives
                // about 0.14 s.
                float tar = _mods[i].IsFileEnabled && _openAnim > 0.25f ? 1f : 0f;
                _mods[i].CrackAnim = !animOn ? tar : Mathf.MoveTowards(_mods[i].CrackAnim, tar, Time.unscaledDeltaTime * 7.2f);
            }

            ModItem activeMod = _mods.Count > 0 ? _mods[((_selectedIndex % _mods.Count) + _mods.Count) % _mods.Count] : null;
            bool hasActiveBinds = activeMod != null && activeMod.KeyBinds.Count > 0;

            // Remembering the mod here lets the drawer keep showing its binds while it slides away
            // after the selection has moved on.
            if (hasActiveBinds) _lastBindsMod = activeMod;

            // The drawer waits until the full layout is past 78% open, after the board has mostly
            // arrived.
            float tBinds = (_isOpen && !_minimalismMode.Value && _openAnim > 0.78f && hasActiveBinds) ? 1f : 0f;
            _bindsSlideAnim = !animOn ? tBinds : Mathf.MoveTowards(_bindsSlideAnim, tBinds, Time.unscaledDeltaTime * 3.4f);

            if (_bindsSlideAnim <= 0.001f && !hasActiveBinds) _lastBindsMod = null;
        }

        /// <summary>
        /// Live binds are written through the ConfigEntry. Offline binds rewrite the first line in
        /// the file whose trimmed text starts with the key name followed by a space or "=", matched
        /// case-insensitively and without regard to section. CurrentValue changes even if the write
        /// fails, and a file with no matching line is written back unchanged.
        /// </summary>
        private void ApplyKeyBindChange(BindItem bind, KeyCode newKey)
        {
            bind.CurrentValue = newKey;
            if (bind.LiveEntry != null)
            {
                bind.LiveEntry.Value = newKey;
                return;
            }

            if (!string.IsNullOrEmpty(bind.CfgFilePath) && File.Exists(bind.CfgFilePath))
            {
                try
                {
                    string[] lines = File.ReadAllLines(bind.CfgFilePath);
                    for (int i = 0; i < lines.Length; i++)
                    {
                        string tr = lines[i].Trim();
                        if (tr.StartsWith(bind.KeyName + " ", StringComparison.OrdinalIgnoreCase) || 
                            tr.StartsWith(bind.KeyName + "=", StringComparison.OrdinalIgnoreCase))
                        {
                            // The rewritten line drops any original indentation and uses BepInEx's
                            // "Key = Value" layout.
                            lines[i] = $"{bind.KeyName} = {newKey}";
                            break;
                        }
                    }
                    File.WriteAllLines(bind.CfgFilePath, lines);
                }
                catch (Exception ex) { Logger.LogError("Offline cfg write error: " + ex.Message); }
            }
        }

        /// <summary>
        /// Mono.Cecil reads the attribute without loading the assembly, so disabled files can be
        /// inspected too. Only top-level types in the main module are searched, and the first
        /// BepInPlugin with at least three constructor arguments wins. Any read error returns
        /// false, and the caller then skips the file.
        /// </summary>
        private bool TryGetPluginMetadata(string filePath, out string guid, out string name, out string ver)
        {
            guid = name = ver = null;
            try
            {
                using (var asm = AssemblyDefinition.ReadAssembly(filePath))
                {
                    foreach (TypeDefinition type in asm.MainModule.Types)
                    {
                        foreach (CustomAttribute attr in type.CustomAttributes)
                        {
                            if (attr.AttributeType.FullName == "BepInEx.BepInPlugin" && attr.ConstructorArguments.Count >= 3)
                            {
                                guid = attr.ConstructorArguments.ElementAt(0).Value?.ToString();
                                name = attr.ConstructorArguments.ElementAt(1).Value?.ToString();
                                ver = attr.ConstructorArguments.ElementAt(2).Value?.ToString();
                                return true;
                            }
                        }
                    }
                }
            }
            catch { }
            return false;
        }

        // ==================== ОФФЛАЙН ПАРСИНГ CFG ====================
        private List<BindItem> ParseOfflineCfgBinds(string guid)
        {
            List<BindItem> list = new List<BindItem>();
            if (string.IsNullOrEmpty(guid)) return list;

            // BepInEx names a plugin's cfg file after its GUID. A GUID-less plugin therefore gets
            // no offline binds.
            string cfgPath = Path.Combine(Paths.ConfigPath, guid + ".cfg");
            if (!File.Exists(cfgPath)) return list;

            try
            {
                var lines = File.ReadAllLines(cfgPath);
                bool nextIsKeyCode = false;

                foreach (var l in lines)
                {
                    string tr = l.Trim();
                    if (tr.StartsWith("# Setting type: KeyCode", StringComparison.OrdinalIgnoreCase))
                    {
                        nextIsKeyCode = true;
                        continue;
                    }
                    if (tr.StartsWith("#") || tr.StartsWith("[") || string.IsNullOrEmpty(tr)) continue;

                    if (nextIsKeyCode && tr.Contains("="))
                    {
                        nextIsKeyCode = false;
                        int eq = tr.IndexOf('=');
                        string k = tr.Substring(0, eq).Trim();
                        string v = tr.Substring(eq + 1).Trim();
                        // Parsing ignores case. Enum.TryParse also accepts numeric strings, so "8"
                        // becomes KeyCode 8.
                        if (Enum.TryParse(v, true, out KeyCode kc))
                        {
                            list.Add(new BindItem { KeyName = k, CurrentValue = kc, CfgFilePath = cfgPath });
                        }
                    }
                    else if (nextIsKeyCode) { nextIsKeyCode = false; }
                }
            }
            catch { }
            // On an exception, the binds collected before the failing point are still returned.
            return list;
        }

        /// <summary>
        /// Rebuilds the whole list each call. Files are found recursively and matched to running
        /// plugins by path, and metadata comes from the running plugin or from Cecil. Files without
        /// a BepInPlugin attribute, such as plain libraries, are dropped. Live or offline binds are
        /// attached, and the selection is wrapped into range.
        /// </summary>
        private void RefreshModList()
        {
            // Crack progress is carried over by GUID, or by file name when there is none, so a
            // refresh does not replay the animation. Files sharing a GUID take the first one's.
            var prev = _mods.GroupBy(m => m.Guid ?? m.FileName).ToDictionary(g => g.Key, g => g.First().CrackAnim);
            _mods.Clear();
            // An empty list here leaves _selectedIndex untouched. Every reader guards on
            // _mods.Count, so that is harmless.
            if (!Directory.Exists(Paths.PluginPath)) return;

            var active = Chainloader.PluginInfos.Values.ToList();
            var files = Directory.GetFiles(Paths.PluginPath, "*.*", SearchOption.AllDirectories)
                .Where(f => f.EndsWith(".dll", StringComparison.OrdinalIgnoreCase) || f.EndsWith(".dll.disabled", StringComparison.OrdinalIgnoreCase));

            foreach (string file in files)
            {
                string fileName = Path.GetFileName(file);
                if (fileName.StartsWith("VelviNia", StringComparison.OrdinalIgnoreCase) || fileName.StartsWith("InGameModManager", StringComparison.OrdinalIgnoreCase)) continue;

                bool isEnabled = file.EndsWith(".dll", StringComparison.OrdinalIgnoreCase);
                // A disabled file's path is mapped back to its .dll form, so "Foo.dll.disabled" is
                // compared as "Foo.dll". A plugin disabled during this session still finds its
                // running instance.
                string cleanPath = isEnabled ? file : file.Substring(0, file.Length - ".disabled".Length);
                var matched = active.FirstOrDefault(p => string.Equals(p.Location, cleanPath, StringComparison.OrdinalIgnoreCase));

                string g, n, v;
                if (matched != null) { g = matched.Metadata.GUID; n = matched.Metadata.Name; v = matched.Metadata.Version.ToString(); }
                else { if (!TryGetPluginMetadata(file, out g, out n, out v)) continue; }

                prev.TryGetValue(g ?? fileName, out float anim);
                // New entries start at their resting value, 1 if enabled and 0 if not, so only
                // later state changes animate.
                if (!prev.ContainsKey(g ?? fileName)) anim = isEnabled ? 1f : 0f;

                ModItem item = new ModItem
                {
                    Guid = g, FileName = fileName, FullPath = file, IsFileEnabled = isEnabled,
                    CrackAnim = anim, DisplayName = n, Version = v, LoadedInstance = matched?.Instance
                };

                // Only the key name is compared, so an "Enabled" bool in any section counts, and a
                // later one replaces an earlier one. Every KeyCode entry, in any section, becomes
                // a live bind.
                if (item.LoadedInstance?.Config != null)
                {
                    foreach (var entry in item.LoadedInstance.Config)
                    {
                        if (entry.Key.Key.Equals("Enabled", StringComparison.OrdinalIgnoreCase) && entry.Value is ConfigEntry<bool> tg)
                        { item.LiveToggleConfig = tg; continue; }
                        if (entry.Value is ConfigEntry<KeyCode> kc)
                        { item.KeyBinds.Add(new BindItem { KeyName = kc.Definition.Key, CurrentValue = kc.Value, LiveEntry = kc }); }
                    }
                }
                else { item.KeyBinds = ParseOfflineCfgBinds(g); }

                _mods.Add(item);
            }

            // The result stays in [0, n). For example, 7 with 5 mods becomes 2. The wheel snaps to
            // it so the disc does not spin after a rescan.
            if (_mods.Count == 0) _selectedIndex = 0;
            else _selectedIndex = ((_selectedIndex % _mods.Count) + _mods.Count) % _mods.Count;
            _visualWheelPos = _selectedIndex;
        }

        /// <summary>
        /// The ModItem changes only after File.Move succeeds. A failure, such as a file locked by
        /// the running game, is logged and the item stays as it was. This relies on disabled paths
        /// ending in ".disabled", which RefreshModList ensures.
        /// </summary>
        private void ToggleModFile(ModItem mod)
        {
            if (mod == null) return;
            try
            {
                // An enabled "Foo.dll" becomes "Foo.dll.disabled", and a disabled
                // "Foo.dll.disabled" loses its last 9 characters and becomes "Foo.dll".
                string target = mod.IsFileEnabled ? mod.FullPath + ".disabled" : mod.FullPath.Substring(0, mod.FullPath.Length - ".disabled".Length);
                File.Move(mod.FullPath, target);
                mod.IsFileEnabled = !mod.IsFileEnabled;
                mod.FullPath = target;
                mod.FileName = Path.GetFileName(target);
                _restartRequired = true;
                if (mod.LiveToggleConfig != null) mod.LiveToggleConfig.Value = mod.IsFileEnabled;
            }
            catch (Exception ex) { Logger.LogError("Toggle error: " + ex.Message); }
        }

        /// <summary>
        /// The index is not wrapped here. Capture is cancelled because the drawer is about to show
        /// a different mod's binds.
        /// </summary>
        private void StepDisc(int dir)
        {
            if (_mods.Count == 0) return;
            _selectedIndex += dir;
            _listeningBind = null;
        }

        private void OnGUI()
        {
            // Both layouts may draw in the same frame while the mode switch crossfades. Styles are
            // only built once something is actually visible.
            if (_openAnim <= 0.001f && _minAnim <= 0.001f) return;
            EnsureStyles();

            if (_minAnim > 0.001f) DrawMinimalistUI();
            if (_openAnim > 0.001f) DrawMaximalistUI();
        }

        /// <summary>
        /// Each part gets its own eased slice of _openAnim: drip 0–0.34, disc 0.16–0.62, board
        /// 0.36–0.76, arm 0.50–0.86 and window 0.64–1. Later draws cover earlier ones, so the
        /// drawer and window, drawn first, slide out from behind the board.
        /// </summary>
        private void DrawMaximalistUI()
        {
            float dripP = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(_openAnim / 0.34f));
            float discP = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01((_openAnim - 0.16f) / 0.46f));
            float pcbP = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01((_openAnim - 0.36f) / 0.40f));
            float armP = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01((_openAnim - 0.50f) / 0.36f));
            float pcbWinP = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01((_openAnim - 0.64f) / 0.36f));

            float screenW = Screen.width;
            ModItem activeMod = _mods.Count > 0 ? _mods[((_selectedIndex % _mods.Count) + _mods.Count) % _mods.Count] : null;

            bool passive = _passiveAnimEnabled.Value && _isOpen && !_minimalismMode.Value;
            // These small sine wobbles add, at most, 0.55 degrees to the disc and 0.30 degrees to
            // the arm. They also move the board up to 2.2 px vertically. All of them are zero when
            // passive motion is off.
            float discBreath = passive ? Mathf.Sin(Time.unscaledTime * 7.5f) * 0.4f + Mathf.Sin(Time.unscaledTime * 19.0f) * 0.15f : 0f;
            float armVibration = passive ? Mathf.Sin(Time.unscaledTime * 4.5f + 0.7f) * 0.22f + Mathf.Sin(Time.unscaledTime * 12.0f) * 0.08f : 0f;
            float pcbBreatheY = passive ? Mathf.Sin(Time.unscaledTime * 2.2f) * 2.2f : 0f;
            float pcbGlow = passive ? 0.95f + 0.05f * Mathf.Sin(Time.unscaledTime * 3.1f) : 1f;

            float discSize = 490f;
            // The disc drops from 260 px above the screen to a center 22 px below the top, and
            // stays 255 px in from the right edge.
            Vector2 discCenter = new Vector2(screenW - 255f, Mathf.Lerp(-260f, 22f, discP));

            float pcbW = 290f;
            float pcbH = 525f;
            // The board slides in from 10 px past the right edge until it sits flush against that
            // edge.
            float pcbX = Mathf.Lerp(screenW + 10f, screenW - pcbW, pcbP);
            float pcbY = pcbBreatheY;

            ModItem drawerTarget = (activeMod != null && activeMod.KeyBinds.Count > 0) ? activeMod : _lastBindsMod;
            if (_bindsSlideAnim > 0.01f && drawerTarget != null && drawerTarget.KeyBinds.Count > 0)
            {
                DrawHorizontalBindsDrawer(pcbX, drawerTarget);
            }

            if (pcbWinP > 0.01f)
            {
                DrawPlayerWindow(discCenter, pcbX, pcbWinP, activeMod);
            }

            if (_colorPanelAnim > 0.01f)
            {
                DrawColorCustomizerPanel();
            }

            if (pcbP > 0.01f)
            {
                Texture2D targetPcb = _texCustomPcb != null ? _texCustomPcb : _texDefaultPcb;
                // pcbGlow ranges from 0.90 to 1.0, so the board's tint dims slightly and pulses.
                GUI.color = new Color(_colPcb.r * pcbGlow, _colPcb.g * pcbGlow, _colPcb.b * pcbGlow, 1f);
                GUI.DrawTexture(new Rect(pcbX, pcbY, pcbW, pcbH), targetPcb);
                GUI.color = Color.white;

                // Вшитые настройки открываются только когда плата почти на месте (85%)
                if (pcbP > 0.85f)
                {
                    DrawEmbeddedBoardSettings(pcbX, pcbY, pcbW, pcbH);
                }
            }

            if (discP > 0.01f)
            {
                // Each mod takes one 60° segment, so six fit on the disc. Turning by
                // -_visualWheelPos * 60 brings the selected segment to the bottom. The (1 - discP)
                // * 180 term adds up to half a turn of spin while the disc drops in.
                float targetAngle = -_visualWheelPos * 60f + (1f - discP) * 180f + discBreath;
                // RotateAroundPivot changes GUI.matrix, so the matrix is saved here and restored
                // after the disc and after each segment.
                Matrix4x4 oldMatrix = GUI.matrix;
                GUIUtility.RotateAroundPivot(targetAngle, discCenter);
                GUI.color = _colDisc;
                GUI.DrawTexture(new Rect(discCenter.x - discSize * 0.5f, discCenter.y - discSize * 0.5f, discSize, discSize), _texDisc);
                GUI.color = Color.white;

                if (_mods.Count > 0)
                {
                    int rounded = Mathf.RoundToInt(_visualWheelPos);
                    // Six segments at 60 degrees each cover the full circle around the rounded
                    // wheel position. With fewer than six mods, the wrapped index repeats a mod,
                    // so 2 mods each appear three times.
                    for (int offset = -3; offset <= 2; offset++)
                    {
                        int rawIdx = rounded + offset;
                        int modIdx = ((rawIdx % _mods.Count) + _mods.Count) % _mods.Count;
                        ModItem mod = _mods[modIdx];

                        float segAngle = rawIdx * 60f + 90f;
                        Matrix4x4 segMatrix = GUI.matrix;
                        // Combined with the disc's rotation of -_visualWheelPos * 60, the net turn
                        // is (rawIdx - _visualWheelPos) * 60. The segment that matches the wheel
                        // position therefore sits unrotated, directly below the center where the
                        // crack box and label are placed.
                        GUIUtility.RotateAroundPivot(segAngle - 90f, discCenter);

                        if (mod.CrackAnim > 0.01f && _crackTextures != null && _crackTextures.Length > 0)
                        {
                            float easedCrack = Mathf.SmoothStep(0f, 1f, mod.CrackAnim);
                            Texture2D crackTex = _crackTextures[modIdx % _crackTextures.Length];
                            float crackBoxW = 140f, crackBoxH = 150f;

                            // The crack is revealed from the bottom up. The group's clip grows
                            // upward, and the texture is shifted so its bottom stays anchored. At
                            // easedCrack 0.5, 75 px are visible, and the texture is drawn at -75
                            // inside the group, so its lower half shows.
                            float boxX = discCenter.x - crackBoxW * 0.5f;
                            float boxBottomY = discCenter.y + 84f + crackBoxH;
                            float visibleScreenHeight = crackBoxH * easedCrack;

                            // Alpha reaches 1 once easedCrack is about 0.71, that is 1/1.4.
                            GUI.color = new Color(1f, 1f, 1f, Mathf.Clamp01(easedCrack * 1.4f));
                            GUI.BeginGroup(new Rect(boxX, boxBottomY - visibleScreenHeight, crackBoxW, visibleScreenHeight));
                            GUI.DrawTexture(new Rect(0f, visibleScreenHeight - crackBoxH, crackBoxW, crackBoxH), crackTex);
                            GUI.EndGroup();
                            GUI.color = Color.white;
                        }

                        // Compared on the wrapped index, so every repeated copy of the selected
                        // mod is highlighted when there are fewer than six mods.
                        bool isActive = (modIdx == ((_selectedIndex % _mods.Count) + _mods.Count) % _mods.Count);
                        Rect tr = new Rect(discCenter.x - 84f, discCenter.y + 132f, 168f, 44f);
                        // Names longer than 18 characters become the first 17 plus an ellipsis, so
                        // the result is still 18 characters.
                        string dp = mod.DisplayName.Length > 18 ? mod.DisplayName.Substring(0, 17) + "…" : mod.DisplayName;
                        string stC = isActive ? "#5818A8" : (mod.IsFileEnabled ? "#1A0B2E" : "#4A3D5C");

                        // A gold copy offset by 1 px is drawn first and acts as a shadow behind
                        // the colored label.
                        GUI.Label(new Rect(tr.x + 1f, tr.y + 1f, tr.width, tr.height), $"<size=11><color=#FFE57F><b>{dp}</b></color></size>\n<size=9><color=#FFE57F>v{mod.Version}</color></size>", _discLabelStyle);
                        GUI.Label(tr, $"<size=11><color={stC}><b>{dp}</b></color></size>\n<size=9><color={stC}><b>v{mod.Version}</b></color></size>", _discLabelStyle);

                        GUI.matrix = segMatrix;
                    }
                }
                GUI.matrix = oldMatrix;

                if (armP > 0.01f)
                {
                    Matrix4x4 armMatrix = GUI.matrix;
                    float armTexW = 315f, armTexH = 97f;
                    // The pivot is the arm's right end, since the texture is drawn to its left.
                    // The pivot slides from beyond the screen to 52 px past the right edge while
                    // the angle eases from -38 to -16 degrees.
                    float armPivotX = Mathf.Lerp(screenW + armTexW + 25f, screenW + 52f, armP);
                    Vector2 armPivot = new Vector2(armPivotX, 185f);
                    GUIUtility.RotateAroundPivot(Mathf.Lerp(-38f, -16f, armP) + armVibration, armPivot);
                    GUI.color = _colArm;
                    GUI.DrawTexture(new Rect(armPivot.x - armTexW, armPivot.y - armTexH * 0.5f, armTexW, armTexH), _texArm);
                    GUI.color = Color.white;
                    GUI.matrix = armMatrix;
                }
            }

            if (dripP > 0.01f)
            {
                float dripW = 511f, dripH = 156f;
                float dripY = Mathf.Lerp(-dripH, -4f, dripP);
                GUI.color = _colDrip;
                GUI.DrawTexture(new Rect(screenW - dripW, dripY, dripW, dripH), _texDrip);
                GUI.color = Color.white;
                GUI.Label(new Rect(screenW - 230f, dripY + 8f, 218f, 24f), "<color=#FFD94A><size=13><b>VelviNia</b></size></color>", _rightHeaderStyle);
            }
        }

        /// <summary>
        /// Sits left of the board and 230 px below the disc center, and grows in height with tWin.
        /// Text and buttons appear only past 80%, so they are never drawn on a half-grown panel.
        /// </summary>
        private void DrawPlayerWindow(Vector2 discCenter, float pcbX, float tWin, ModItem activeMod)
        {
            float winW = 246f;
            float winH = 102f * tWin;
            float winX = pcbX - winW - 12f;
            float winY = discCenter.y + 230f;

            GUI.color = new Color(0.16f, 0.08f, 0.28f, 0.98f);
            GUI.DrawTexture(new Rect(winX, winY, winW, winH), _texWhite);
            GUI.color = new Color(0.95f, 0.75f, 0.2f, 1f);
            GUI.DrawTexture(new Rect(winX, winY, winW, 20f), _texWhite);
            GUI.color = Color.white;

            if (tWin <= 0.8f) return;

            string pn = activeMod != null ? activeMod.DisplayName : T("Нет модов", "No mods");
            GUI.Label(new Rect(winX + 8f, winY + 1f, winW - 16f, 20f), $"<color=#1A0B2E><size=11><b>{pn}</b></size></color>");

            if (GUI.Button(new Rect(winX + 10f, winY + 27f, 66f, 36f), "<b>◀◀</b>", _solidBtnStyle)) StepDisc(-1);

            bool fileEn = activeMod != null && activeMod.IsFileEnabled;
            // backgroundColor tints the solid button texture gold while the active mod's file is
            // enabled.
            GUI.backgroundColor = fileEn ? new Color(0.95f, 0.75f, 0.15f, 1f) : Color.white;
            string stLbl = IsEn ? (fileEn ? "<b>■ ON</b>" : "<b>▶ OFF</b>") : (fileEn ? "<b>■ ВКЛ</b>" : "<b>▶ ВЫКЛ</b>");
            if (GUI.Button(new Rect(winX + 83f, winY + 27f, 80f, 36f), stLbl, _solidBtnStyle))
                if (activeMod != null) ToggleModFile(activeMod);
            GUI.backgroundColor = Color.white;

            if (GUI.Button(new Rect(winX + 170f, winY + 27f, 66f, 36f), "<b>▶▶</b>", _solidBtnStyle)) StepDisc(1);

            // The restart warning overrides the per-mod status once any file has been renamed this
            // session.
            string sInfo = _restartRequired ? T("⚠ Перезапусти игру для .dll", "⚠ Restart game for .dll") :
                           (activeMod != null ? (activeMod.LiveToggleConfig != null ? T("Статус: Live-переключение", "Status: Live toggle") : T("Статус: Файл .dll / .disabled", "Status: .dll / .disabled file")) : "");
            GUI.Label(new Rect(winX + 10f, winY + 70f, winW - 20f, 22f), $"<size=10><color=#FFD94A>{sInfo}</color></size>");
        }

        /// <summary>
        /// Slides from behind the board, which is drawn afterward and covers it at the start, to 12
        /// px left of it. The height is 34 + 30 per bind, so 3 binds give 124 px. Clicking a bind's
        /// button starts capture, and clicking it again cancels.
        /// </summary>
        private void DrawHorizontalBindsDrawer(float pcbX, ModItem mod)
        {
            int numBinds = mod.KeyBinds.Count;
            float w = 246f;
            float h = 34f + numBinds * 30f;
            float progress = Mathf.SmoothStep(0f, 1f, _bindsSlideAnim);

            float targetX = pcbX - w - 12f;
            float startX = pcbX + 16f;
            float curX = Mathf.Lerp(startX, targetX, progress);
            float curY = 362f;

            Rect dr = new Rect(curX, curY, w, h);
            GUI.color = new Color(0.18f, 0.06f, 0.34f, 0.98f);
            GUI.DrawTexture(dr, _texWhite);
            GUI.color = new Color(0.95f, 0.75f, 0.15f, 1f);
            GUI.DrawTexture(new Rect(dr.x, dr.y, dr.width, 4f), _texWhite);
            GUI.color = Color.white;

            GUI.Label(new Rect(dr.x + 10f, dr.y + 6f, dr.width - 20f, 22f), $"<size=11><color=#FFD94A><b>{T("Бинды мода:", "Mod Keybinds:")}</b></color></size>");

            for (int i = 0; i < numBinds; i++)
            {
                BindItem b = mod.KeyBinds[i];
                float itemY = dr.y + 28f + i * 30f;
                GUI.Label(new Rect(dr.x + 10f, itemY + 3f, 130f, 22f), $"<size=10>{b.KeyName}</size>");
                bool isListening = _listeningBind == b;
                string btnLabel = isListening ? T("Жми...", "Key...") : $"[{b.CurrentValue}]";
                GUI.backgroundColor = isListening ? new Color(1f, 0.8f, 0.1f, 1f) : Color.white;
                if (GUI.Button(new Rect(dr.x + 142f, itemY, 94f, 24f), $"<size=10><b>{btnLabel}</b></size>", _solidBtnStyle))
                    _listeningBind = isListening ? null : b;
            }
            GUI.backgroundColor = Color.white;
        }

        /// <summary>
        /// The left edge of each row steps further right on every row, from 30 to 86 px, while
        /// every right edge stays 12 px inside the board.
        /// </summary>
        private void DrawEmbeddedBoardSettings(float pcbX, float pcbY, float pcbW, float pcbH)
        {
            float posRight = pcbX + pcbW - 12f;
            float startY = pcbY + 280f;

            Rect hr = new Rect(pcbX + 30f, startY, posRight - (pcbX + 30f), 20f);
            GUI.color = new Color(0.12f, 0.03f, 0.24f, 1f);
            GUI.DrawTexture(hr, _texWhite);
            GUI.color = Color.white;
            GUI.Label(new Rect(hr.x + 6f, hr.y + 1f, hr.width - 8f, 20f), $"<color=#FFD94A><size=10><b>{T("НАСТРОЙКИ МЕНЕДЖЕРА", "MANAGER SETTINGS")}</b></size></color>");

            // 1. Язык
            float y1 = startY + 23f;
            if (GUI.Button(new Rect(pcbX + 32f, y1, posRight - (pcbX + 32f), 24f), T("Язык: Русский (RU)", "Language: English (EN)"), _solidBtnStyle))
                _language.Value = IsEn ? "RU" : "EN";

            // 2. Плата
            float y2 = startY + 50f;
            string pcbLabel = _pcbFiles.Count == 0 ? T("Фон платы: Стандарт", "PCB BG: Default") :
                              (_currentPcbIdx < 0 ? T($"Фон платы: Стандарт ({_pcbFiles.Count})", $"PCB BG: Default ({_pcbFiles.Count})") :
                              T($"Фон платы: {_currentPcbIdx + 1}/{_pcbFiles.Count}", $"PCB BG: {_currentPcbIdx + 1}/{_pcbFiles.Count}"));
            // Each press runs CyclePcbBackground, which rescans the folder first, so this label
            // catches up on the next repaint.
            if (GUI.Button(new Rect(pcbX + 42f, y2, posRight - (pcbX + 42f), 24f), pcbLabel, _solidBtnStyle)) CyclePcbBackground();

            // 3. Минимализация и Раскрыть Цвета
            float y3 = startY + 77f;
            // The row is split into two equal buttons with a 4 px gap.
            float wDiv = (posRight - (pcbX + 52f) - 4f) * 0.5f;
            // Only the mode is set here. Update then animates this layout out and the minimal one
            // in.
            if (GUI.Button(new Rect(pcbX + 52f, y3, wDiv, 24f), T("Минимализм", "Minimalism"), _solidBtnStyle)) _minimalismMode.Value = true;
            if (GUI.Button(new Rect(pcbX + 52f + wDiv + 4f, y3, wDiv, 24f), _colorPanelOpen ? T("Цвета: СКРЫТЬ", "Colors: HIDE") : T("Цвета: ОТКР.", "Colors: OPEN"), _solidBtnStyle))
                _colorPanelOpen = !_colorPanelOpen;

            // 4. Чекбоксы
            float y4 = startY + 104f;
            Rect tr1 = new Rect(pcbX + 64f, y4, posRight - (pcbX + 64f), 20f);
            GUI.color = new Color(0.12f, 0.03f, 0.24f, 1f);
            GUI.DrawTexture(tr1, _texWhite);
            GUI.color = Color.white;
            // Whatever the toggle returns is written back every frame the settings are drawn.
            _animationsEnabled.Value = GUI.Toggle(new Rect(tr1.x + 3f, tr1.y + 1f, tr1.width - 4f, 18f), _animationsEnabled.Value, T(" Анимации UI", " UI Animations"));

            float y5 = startY + 126f;
            Rect tr2 = new Rect(pcbX + 74f, y5, posRight - (pcbX + 74f), 20f);
            GUI.color = new Color(0.12f, 0.03f, 0.24f, 1f);
            GUI.DrawTexture(tr2, _texWhite);
            GUI.color = Color.white;
            _passiveAnimEnabled.Value = GUI.Toggle(new Rect(tr2.x + 3f, tr2.y + 1f, tr2.width - 4f, 18f), _passiveAnimEnabled.Value, T(" Пассивные анимки", " Passive Anims"));

            // 5. Refresh / Close
            float y6 = startY + 150f;
            float wEnd = (posRight - (pcbX + 86f) - 4f) * 0.5f;
            if (GUI.Button(new Rect(pcbX + 86f, y6, wEnd, 26f), T("Обновить", "Refresh"), _solidBtnStyle)) RefreshModList();
            if (GUI.Button(new Rect(pcbX + 86f + wEnd + 4f, y6, wEnd, 26f), T("Закрыть [F8]", "Close [F8]"), _redBtnStyle)) _isOpen = false;
        }

        /// <summary>
        /// The sliders edit the color of the selected tab, with alpha fixed at 1. Any frame where
        /// the color differs saves all five colors to config and rebuilds the button textures, so
        /// dragging a slider saves on every frame that the value changes.
        /// </summary>
        private void DrawColorCustomizerPanel()
        {
            float w = 310f, h = 168f;
            float panelX = Screen.width - w - 12f;
            float panelY = 535f;
            float p = Mathf.SmoothStep(0f, 1f, _colorPanelAnim);
            float slideX = Mathf.Lerp(Screen.width + 15f, panelX, p);

            GUI.color = new Color(0.14f, 0.05f, 0.26f, 0.98f);
            GUI.DrawTexture(new Rect(slideX, panelY, w, h), _texWhite);
            GUI.color = new Color(0.95f, 0.75f, 0.2f, 1f);
            GUI.DrawTexture(new Rect(slideX, panelY, w, 20f), _texWhite);
            GUI.color = Color.white;
            GUI.Label(new Rect(slideX + 8f, panelY + 1f, w - 16f, 20f), $"<color=#1A0B2E><size=11><b>{T("НАСТРОЙКА ЦВЕТОВ ТЕКСТУР И КНОПОК", "CUSTOMIZE TEXTURE & BUTTON COLORS")}</b></size></color>");

            string[] tabs = IsEn ? new[] { "Drip", "Disc", "Arm", "PCB", "Btns" } : new[] { "Подтёк", "Диск", "Тонарм", "Плата", "Кнопки" };
            float tabW = (w - 24f) / 5f;
            for (int i = 0; i < 5; i++)
            {
                GUI.backgroundColor = _colorTargetTab == i ? new Color(0.95f, 0.75f, 0.15f, 1f) : Color.white;
                if (GUI.Button(new Rect(slideX + 8f + i * (tabW + 2f), panelY + 25f, tabW, 24f), tabs[i], _solidBtnStyle)) _colorTargetTab = i;
            }
            GUI.backgroundColor = Color.white;

            // Tab order is drip, disc, arm, board, buttons. Index 4 and anything beyond it mean
            // the buttons.
            Color curC = _colorTargetTab == 0 ? _colDrip : _colorTargetTab == 1 ? _colDisc : _colorTargetTab == 2 ? _colArm : _colorTargetTab == 3 ? _colPcb : _colButtons;
            float r = GUI.HorizontalSlider(new Rect(slideX + 42f, panelY + 58f, w - 54f, 16f), curC.r, 0f, 1f);
            float g = GUI.HorizontalSlider(new Rect(slideX + 42f, panelY + 80f, w - 54f, 16f), curC.g, 0f, 1f);
            float b = GUI.HorizontalSlider(new Rect(slideX + 42f, panelY + 102f, w - 54f, 16f), curC.b, 0f, 1f);

            GUI.Label(new Rect(slideX + 10f, panelY + 54f, 30f, 20f), "<color=#FF6666><b>R:</b></color>");
            GUI.Label(new Rect(slideX + 10f, panelY + 76f, 30f, 20f), "<color=#66FF66><b>G:</b></color>");
            GUI.Label(new Rect(slideX + 10f, panelY + 98f, 30f, 20f), "<color=#66AAFF><b>B:</b></color>");

            Color nc = new Color(r, g, b, 1f);
            if (nc != curC)
            {
                if (_colorTargetTab == 0) _colDrip = nc; else if (_colorTargetTab == 1) _colDisc = nc; else if (_colorTargetTab == 2) _colArm = nc; else if (_colorTargetTab == 3) _colPcb = nc; else _colButtons = nc;
                SaveAllColors();
            }

            if (GUI.Button(new Rect(slideX + 10f, panelY + 130f, 140f, 26f), T("Сбросить цвета", "Reset Colors"), _solidBtnStyle))
            {
                // These match the defaults bound in Awake, since 33 0F 61 in hex gives 51/255 =
                // 0.2, 15/255 ≈ 0.06 and 97/255 ≈ 0.38.
                _colDrip = _colDisc = _colArm = _colPcb = Color.white;
                _colButtons = new Color(0.20f, 0.06f, 0.38f, 1f);
                SaveAllColors();
            }

            if (GUI.Button(new Rect(slideX + 160f, panelY + 130f, 140f, 26f), T("Готово", "Done"), _solidBtnStyle)) _colorPanelOpen = false;
        }

        /// <summary>
        /// A flat panel slides in from the right edge. Its GUILayout scroll list shows each mod
        /// with a toggle button and its binds, above a fixed row of language, refresh and close
        /// buttons.
        /// </summary>
        private void DrawMinimalistUI()
        {
            float w = 360f, h = 420f;
            float p = Mathf.SmoothStep(0f, 1f, _minAnim);
            float px = Mathf.Lerp(Screen.width + 15f, Screen.width - w - 16f, p);
            float py = 16f;

            GUI.color = new Color(0.08f, 0.09f, 0.11f, 0.96f);
            GUI.DrawTexture(new Rect(px, py, w, h), _texWhite);
            GUI.color = new Color(0.25f, 0.27f, 0.32f, 1f);
            GUI.DrawTexture(new Rect(px, py, w, 26f), _texWhite);
            GUI.color = Color.white;

            GUI.Label(new Rect(px + 10f, py + 4f, 210f, 20f), "<b>VelviNia (Minimal)</b>");
            if (GUI.Button(new Rect(px + w - 135f, py + 3f, 128f, 20f), T("Максимализм", "Maximalism"), _solidBtnStyle)) _minimalismMode.Value = false;

            // The area starts below the 26 px header bar, and subtracting 76 from the height
            // leaves room for the bottom button row.
            GUILayout.BeginArea(new Rect(px + 10f, py + 32f, w - 20f, h - 76f));
            _minScrollPos = GUILayout.BeginScrollView(_minScrollPos);
            foreach (ModItem m in _mods)
            {
                GUILayout.BeginVertical("box");
                GUILayout.BeginHorizontal();
                GUILayout.Label($"<b>{m.DisplayName}</b> <size=10>v{m.Version}</size>");
                string badge = m.IsFileEnabled ? T("ВКЛ", "ON") : T("ВЫКЛ", "OFF");
                GUI.backgroundColor = m.IsFileEnabled ? new Color(0.20f, 0.75f, 0.35f) : new Color(0.45f, 0.45f, 0.48f);
                // The list uses the default skin's buttons, tinted green or grey by
                // backgroundColor. It calls the same rename path as the full layout.
                if (GUILayout.Button(badge, GUILayout.Width(65f), GUILayout.Height(22f))) ToggleModFile(m);
                GUI.backgroundColor = Color.white;
                GUILayout.EndHorizontal();

                foreach (BindItem b in m.KeyBinds)
                {
                    GUILayout.BeginHorizontal();
                    GUILayout.Label($"  <size=10>{b.KeyName}</size>");
                    bool isListening = _listeningBind == b;
                    if (GUILayout.Button(isListening ? "..." : $"[{b.CurrentValue}]", GUILayout.Width(85f), GUILayout.Height(20f)))
                        _listeningBind = isListening ? null : b;
                    GUILayout.EndHorizontal();
                }
                GUILayout.EndVertical();
            }
            GUILayout.EndScrollView();
            GUILayout.EndArea();

            float btnY = py + h - 36f;
            if (GUI.Button(new Rect(px + 10f, btnY, 105f, 26f), IsEn ? "Lang: EN" : "Язык: RU", _solidBtnStyle))
                _language.Value = IsEn ? "RU" : "EN";
            if (GUI.Button(new Rect(px + 122f, btnY, 110f, 26f), T("Обновить", "Refresh"), _solidBtnStyle)) RefreshModList();
            if (GUI.Button(new Rect(px + 239f, btnY, 111f, 26f), T("Закрыть [F8]", "Close [F8]"), _redBtnStyle)) _isOpen = false;
        }
    }
}
