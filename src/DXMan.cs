using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BurlyDX;
using SimpleJSON;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Mathf = UnityEngine.Mathf;

/// <summary>
/// DX Manager: This class can display text on the screen, and show a speaker icon indicating it is finished.  Also, it is responsible for performing check for lines being removed from stack.
/// 
/// DX and BURLY Used Interchangeably
/// </summary>
public class DXMan : Prop
{
    #region Unity Inspector Variables

    [SerializeField]
    private TextMeshPro textMesh;

    [SerializeField]
    private TextContainer textBox;

    [SerializeField]
    private TMP_FontAsset[] normalFonts;

    [SerializeField]
    private TMP_FontAsset[] italicsFonts;

    [SerializeField]
    private TMP_FontAsset[] boldFonts;

    [SerializeField]
    private int iconYPadding = 95;

    [SerializeField]
    private Prop iconContinue;

    [SerializeField]
    private Prop iconEnd;

    [SerializeField]
    private TextAsset dxZones;

    #endregion

    #region Private Variables

    // Manager Instance
    private static DXMan dxMan;
    private BurlyEngine burlyEngine;
    private UICamera uiCamera;

    // Displaying Line Variables
    private bool displayingLine = false;
    private bool dxIsFading = false;
    private bool arrivedAtPause = false;
    private bool dxIsVisible = false;
    private bool grammaticalPauseNextChar = false;
    private bool ignoreFirstTouch = false;
    private bool lineComplete = false;
    private bool manualAdvance = false;
    private bool pauseDX = false;
    private bool raisingAnchor = false;
    private bool scriptedAdvance = false;
    private bool willShowIcon = true;

    // Display Variables
    private char[] lineCharacters;

    private Color iconColor;
    private Color tempColor;
    private Color textColor;

    // Fonts
    private Dictionary<string, int> fontLanguageIndices = new Dictionary<string, int>
    {
        { "EN", 0 },
        { "BP", 0 },
        { "CS", 1 },
        { "CT", 2 },
        { "FR", 0 },
        { "DE", 0 },
        { "IT", 0 },
        { "JP", 3 },
        { "RU", 4 },
        { "SP", 0 }
    };

    // XZones
    private Dictionary<string, XZone> xZones;

    // YZones
    private Dictionary<string, int> yZones;

    // Line/Scene/Script
    private DXScript dxScript;

    // Current Line Variables
    private int charactersPerSecond = 30;
    private int normalDXSpeed;

    // Set in Awake
    private float defaultTextBoxWidth;
    private float grammaticalPauseTime;

    // Settings - NON SERIALIZED

    // Icon Fade Time (Settings
    private float iconFadeTime = 0.5f;

    // Icon Rotation Speed (Settings)
    private float iconRotationSpeed = 41f;

    // DX Pause Characters
    private char[] pauseCharacters = new char[] { ',', '.', '…', '!', '?', '—' };

    // Grammatical pause lengths for each pause character.  The index of this array corresponds to the index of the character that matches it.
    private float[] grammaticalPauseLengths = new float[] { 0.1f, 0.1667f, 0.2f, 0.1667f, 0.1667f, 0.1f };

    // Time to fade in and out DX Box (Settings)
    private float showHideTime = 0.75f;

    // Display Line Coroutine
    private IEnumerator ieDisplayLine;

    private InputMan inputMan;

    // Number of Characters to make Visible initially in Text Mesh.
    private int initialVisibleCharacters = 0;

    // Stores the pause commands
    private SortedDictionary<int, float> linePauses;

    // String Constants
    private string boldFontTag;
    private string italicsFontTag;
    private string languageCode;
    private string currDXFileName = string.Empty;
    private string currLineCode = string.Empty;
    private TextAsset dxFile;
    private TMP_FontAsset normalFont;
    private TMP_FontAsset italicsFont;
    private TMP_FontAsset boldFont;
    private TMP_SubMesh[] submeshes;
    const float defaultFontSize = 60f;
    const float japaneseFontSize = 55f;
    const float brazilianFontSize = 58f;
    const float defaultDXLineSpacing = 126f;
    const float japaneseDXLineSpacing = 51f;
    const int lineSpacing = 64;

    // Constants
    const string closeFontTag = "</font>";

    const string emptyString = "";
    const string leftBracket = "[";
    const string rightBracket = "]";
    const string lessThan = "<";
    const string greaterThan = ">";
    const string newLine = "\n";
    const string openItalicsTag = "<i>";
    const string closeItalicsTag = "</i>";
    const string openBoldTag = "<b>";
    const string closeBoldTag = "</b>";

    const string dxFilePath = "dx_text/DX_";

    #endregion

    #region Properties

    public static DXMan Manager { get { return dxMan; } }

    /// <summary>
    /// Will return true if no DX line is displaying, or the displayed line is complete.  Used for being able to change languages.
    /// </summary>
    public bool CanSetLanguage { get { return !displayingLine || lineComplete && !raisingAnchor && currLineCode != string.Empty; } }

    public bool DisplayingLine { get { return displayingLine; } }

    public bool DXIsFading { get { return dxIsFading; } }

    /// <summary>
    /// Returns true if a script is calling AdvanceDX().
    /// </summary>
    public bool ManualAdvance { get { return manualAdvance; } set { manualAdvance = value; } }

    /// <summary>
    /// Returns true if the DX icon is above the DX box.  Used in order to fade the icon in the right position.
    /// </summary>
    public bool RaisingAnchor { get { return raisingAnchor; } }

    /// <summary>
    /// Returns true if the DX has recieved a script/advance.
    /// </summary>
    public bool ScriptedAdvance { get { return scriptedAdvance; } set { scriptedAdvance = value; } }

    /// <summary>
    /// Returns true if dx_man will show the "continue" icon, or false if not.
    /// </summary>
    public bool WillShowIcon { get { return willShowIcon; } set { willShowIcon = value; } }

    public char[] PauseCharacters { get { return pauseCharacters; } }

    public Dictionary<string, XZone> XZones { get { return xZones; } }

    public Dictionary<string, int> YZones { get { return yZones; } }

    public override float Alpha
    {
        get { return textMesh.color.a; }

        set
        {
            tempColor = textMesh.color;
            tempColor.a = value;
            textMesh.color = tempColor;
        }
    }

    /// <summary>
    /// The default length of the grammatical pauses.  The index of this array corresponds to the index of the character that matches it.
    /// </summary>
    public float[] GrammaticalPauseLengths { get { return grammaticalPauseLengths; } }

    /// <summary>
    /// Returns or sets the speed of the DX Dialog in characters per second.
    /// </summary>
    public int DXSpeed { get { return charactersPerSecond; } set { charactersPerSecond = value; } }

    /// <summary>
    /// Returns or sets the initial number of visible characters in a line.
    /// </summary>
    public int InitialVisibleCharacters { get { return initialVisibleCharacters; } set { initialVisibleCharacters = value; } }

    public int NormalDXSpeed { get { return normalDXSpeed; } }

    /// <summary>
    /// Cached reference of the currently loaded DX Script.
    /// </summary>
    public DXScript Script { get { return dxScript; } }

    public TMP_FontAsset NormalFont { get { return normalFont; } }

    public TMP_FontAsset ItalicsFont { get { return italicsFont; } }

    public TMP_FontAsset EnglishFont { get { return normalFonts[0]; } }

    public TMP_FontAsset ChineseSimplifiedFont { get { return normalFonts[1]; } }

    public TMP_FontAsset ChineseTraditionalFont { get { return normalFonts[2]; } }

    public TMP_FontAsset JapaneseFont { get { return normalFonts[3]; } }

    public TMP_FontAsset RussianFont { get { return normalFonts[4]; } }

    #endregion

    #region Thread Safe Properties
    #endregion

    #region MonoBehaviors

    protected override void Awake()
    {
        // This is a singleton. Later copies remove only this component, not their GameObject.
        if (dxMan == null)
        {
            dxMan = this;
            uiCamera = UICamera.Manager;
            normalFont = normalFonts[0];
            italicsFont = italicsFonts[0];
            boldFont = boldFonts[0];
            base.Awake();
        }
        else if (dxMan != this)
            Destroy(this);
    }

    protected override void Start()
    {
        burlyEngine = BurlyEngine.Manager;
        if (burlyEngine != null)
        {
            if (burlyEngine.HasSetLanguage)
                SetLanguage(burlyEngine.LanguageCode);
        }

        normalDXSpeed = charactersPerSecond;

        ZoneSetup();

        // This reads BurlyEngine.Manager directly, so it fails if the engine is missing, even
        // though the check above allows for that.
        inputMan = BurlyEngine.Manager.InputManager;
        SetColor(textMesh.color);
        defaultTextBoxWidth = textBox.width;
    }

    #endregion

    #region Public Methods

    public void ResolutionUpdate()
    {
        textBox.height = uiCamera.OrthographicSize * 2;
    }

    /// <summary>
    /// Changes the color of the DX Text and Icons.
    /// </summary>
    /// <param name="newColor">The new color of the DX Text and Icons.</param>
    public void SetColor(Color newColor)
    {
        textColor = newColor;
        textMesh.color = textColor;
        // The icons take the text color but start invisible. ShowIcon later fades them in to half
        // the text alpha.
        newColor.a = 0;
        iconContinue.SetColor(newColor, false);
        iconEnd.SetColor(newColor, false);
    }

    /// <summary>
    /// Sets the font to use depending on the language.
    /// </summary>
    public void SetLanguage(string newLanguageCode)
    {
        // An unknown code throws a KeyNotFoundException. An index beyond the assigned fonts falls
        // back to index 0.
        int fontIndex = fontLanguageIndices[newLanguageCode];

        if ((newLanguageCode == "JP") || (newLanguageCode == "CS") || (newLanguageCode == "CT"))
        {
            textMesh.fontSize = japaneseFontSize;
            textMesh.lineSpacing = japaneseDXLineSpacing;
        }
        else if (newLanguageCode == "BP")
        {
            textMesh.fontSize = brazilianFontSize;
            textMesh.lineSpacing = defaultDXLineSpacing;
        }
        else if (newLanguageCode == "FR")
        {
            textMesh.fontSize = brazilianFontSize;
            textMesh.lineSpacing = defaultDXLineSpacing;
        }
        else if (newLanguageCode == "DE")
        {
            textMesh.fontSize = japaneseFontSize;
            textMesh.lineSpacing = defaultDXLineSpacing;
        }
        else if (newLanguageCode == "RU")
        {
            textMesh.fontSize = brazilianFontSize;
            textMesh.lineSpacing = japaneseDXLineSpacing;
        }
        else
        {
            textMesh.fontSize = defaultFontSize;
            textMesh.lineSpacing = defaultDXLineSpacing;
        }

        if (fontIndex >= normalFonts.Length)
            fontIndex = 0;

        normalFont = normalFonts[fontIndex];
        italicsFont = italicsFonts[fontIndex];
        boldFont = boldFonts[fontIndex];
        textMesh.font = normalFont;
        italicsFontTag = "<font=\"" + italicsFont.name + "\">";
        boldFontTag = "<font=\"" + boldFont.name + "\">";
        initialVisibleCharacters = 0;
        // Dropping the script makes LoadDXFile build a new one for the new language. If no file is
        // found, dxScript stays null.
        dxScript = null;
        LoadDXFile(currDXFileName);
        // A finished line on screen is re-laid out in the new language right away. Pause commands
        // are stripped because the line is already fully shown.
        if (displayingLine && lineComplete && !raisingAnchor && currLineCode != string.Empty)
        {
            DXLine currDXLine = dxScript.GetLine(currLineCode);
            string lineText = FormatTags(currDXLine.Text);
            var pauseStartIndex = lineText.IndexOf(leftBracket);
            while (pauseStartIndex != -1)
            {
                lineText = lineText.Remove(pauseStartIndex, lineText.IndexOf(rightBracket) - pauseStartIndex + 1);
                pauseStartIndex = lineText.IndexOf(leftBracket);
            }
            TextBoxSetup(currDXLine, lineText);
            // This number is simply larger than any line, so all characters show.
            textMesh.maxVisibleCharacters = 99999;
            PositionIcon(iconContinue);
            PositionIcon(iconEnd);
        }
    }

    public void SetNormalStyle()
    {
        textMesh.font = normalFont;
    }

    public void SetItalicStyle()
    {
        textMesh.font = italicsFont;
    }

    // SETUP X & Y Zones
    private void ZoneSetup()
    {
        JSONNode dxZonesNode = JSON.Parse(dxZones.text);
        JSONNode xZonesNode = dxZonesNode["XZones"];
        JSONNode yZonesNode = dxZonesNode["YZones"];
        xZones = new Dictionary<string, XZone>();
        yZones = new Dictionary<string, int>();

        var xZoneNodesDict = xZonesNode.AsObject.Dict;
        foreach (KeyValuePair<string, JSONNode> pair in xZoneNodesDict)
        {
            xZones[pair.Key] = new XZone(pair.Key, pair.Value);
        }

        var yZoneNodesDict = yZonesNode.AsObject.Dict;
        foreach (KeyValuePair<string, JSONNode> pair in yZoneNodesDict)
        {
            yZones[pair.Key] = pair.Value.AsInt;
        }
    }

    public void LoadDXFile(string fileName)
    {
        currDXFileName = fileName;

        if (dxFile != null)
        {
            dxFile = null;
        }

        if (burlyEngine != null)
        {
            dxFile = Resources.Load<TextAsset>(dxFilePath + fileName + "_" + burlyEngine.LanguageCode);
            if (dxFile == null && burlyEngine.LanguageCode != "EN")
                dxFile = Resources.Load<TextAsset>(dxFilePath + fileName + "_EN");
        }
        else
        {
            dxFile = Resources.Load<TextAsset>(dxFilePath + fileName + "_" + BurlyEngine.Manager.LanguageCode);
            if (dxFile == null && BurlyEngine.Manager.LanguageCode != "EN")
                dxFile = Resources.Load<TextAsset>(dxFilePath + fileName + "_EN");
        }

        if (dxFile != null)
        {
            if (dxScript == null)
                dxScript = new DXScript();

            dxScript.InitScript(dxFile);
        }
    }

    public TextAsset GetDXFile(string fileName)
    {
        TextAsset dxFile;
        if (burlyEngine != null)
        {
            dxFile = Resources.Load<TextAsset>(dxFilePath + fileName + "_" + burlyEngine.LanguageCode);
            if (dxFile == null && burlyEngine.LanguageCode != "EN")
                dxFile = Resources.Load<TextAsset>(dxFilePath + fileName + "_EN");
        }
        else
        {
            dxFile = Resources.Load<TextAsset>(dxFilePath + fileName + "_" + BurlyEngine.Manager.LanguageCode);
            if (dxFile == null && BurlyEngine.Manager.LanguageCode != "EN")
                dxFile = Resources.Load<TextAsset>(dxFilePath + fileName + "_EN");
        }
        return dxFile;
    }

    /// <summary>
    /// Retrieves a DXScene instance from the current DXScript.
    /// </summary>
    /// <param name="sceneName">Name of the scene corresponding to the desired scene, enclosed in {}.</param>
    /// <returns>Returns null if the specified scene cannot be found.</returns>
    public DXScene GetScene(string sceneName)
    {
        return dxScript.GetScene(sceneName);
    }

    /// <summary>
    /// Retrieves a DXLine instance from the current DXScript.
    /// </summary>
    /// <param name="lineCode">The unique code used to identify the line.</param>
    /// <returns>Returns null if the specified line cannot be found.</returns>
    public string GetLine(string lineCode)
    {
        DXLine dxLine = dxScript.GetLine(lineCode);
        return dxLine != null ? dxLine.Text : null;
    }

    /// <summary>
    /// Returns a coroutine that plays all of the lines in a scene.  The last line is said as the last line.
    /// </summary>
    /// <param name="sceneName">Name of the scene corresponding to the desired scene to play, enclosed in {}.</param>
    public IEnumerator SayScene(string sceneName)
    {
        DXScene dxScene = dxScript.GetScene(sceneName);
        if (dxScene != null)
        {
            inputMan.DisableInput();
            var sceneLength = dxScene.Length;
            for (int x = 0; x < sceneLength; ++x)
            {
                // Only the last line of the scene gets the end icon and a fade. Earlier lines
                // clear after each tap.
                if (x < (sceneLength - 1))
                    yield return StartCoroutine(Say(dxScene.Lines[x],false,true));
                else
                    yield return StartCoroutine(Say(dxScene.Lines[x], true, true));
            }
        }
        else
            yield return null;
    }

    /// <summary>
    /// Retrieves a DX Line from the currently loaded script and says that line one character at a time at the predetermined speed.  DX Man will NOT advance to the next line until player touches.
    /// NOTE: Calling this method more than once will stop any previous Say coroutines in order to play this coroutine
    /// </summary>
    /// <param name="lineCode">Name of the Line corresponding to the desired text line to display.</param>
    public IEnumerator Say(string lineCode, bool lastLine = false, bool clearLine = true)
    {
        yield return StartCoroutine(Say(dxScript.GetLine(lineCode), lastLine, clearLine));
    }

    /// <summary>
    /// Says the DX Line one character at a time at the predetermined speed.  DX Man will NOT advance to the next line until player touches.
    /// </summary>
    /// <param name="dxLine">DX Line to display.</param>
    public IEnumerator Say(DXLine dxLine, bool lastLine = false, bool clearLine = true)
    {
        // Stop Previous Displayer
        if (ieDisplayLine != null)
        {
            StopCoroutine(ieDisplayLine);
            ieDisplayLine = null;
        }

        // The enumerator is kept so a newer Say, or Reset, can stop this one part way through.
        ieDisplayLine = DisplayLine(dxLine, lastLine, clearLine);
        yield return StartCoroutine(ieDisplayLine);
        ieDisplayLine = null;
        yield break;
    }

    private IEnumerator DisplayLine(DXLine dxLine, bool isLastLine = false, bool clearLine = true)
    {
        currLineCode = dxLine.LineCode;
        displayingLine = true;
        lineComplete = false;
        raisingAnchor = false;

        string taglessLine = RemoveTags(dxLine.Text);
        lineCharacters = taglessLine.ToCharArray();
        int numChars = lineCharacters.Length;
        string lineText = FormatTags(dxLine.Text);

        float pauseLength = 0f;
        bool hasLinePauses = false;
        var pauseStartIndex = lineText.IndexOf(leftBracket);
        if (pauseStartIndex != -1)
        {
            hasLinePauses = true;
            linePauses = new SortedDictionary<int, float>();
            while (pauseStartIndex != -1)
            {
                // Pause commands are found in both strings: lineText keeps rich-text tags, so its
                // bracket index differs from the tagless index used as the pause key. Both copies
                // must drop the same command each pass or the next search finds the old bracket.
                var lengthStartIndex = taglessLine.IndexOf(leftBracket);
                var lengthEndIndex = taglessLine.IndexOf(rightBracket) - lengthStartIndex;
                // The text between the brackets must parse as a float. For "Hi[0.5] there" the key
                // is 2 and the length 0.5; a non-number throws and ends the coroutine.
                pauseLength = float.Parse(taglessLine.Substring(lengthStartIndex + 1, lengthEndIndex - 1));
                // Two commands at the same visible index throw here, because the sorted dictionary
                // rejects duplicate keys.
                linePauses.Add(lengthStartIndex, pauseLength);

                // The removal length comes from the tagless copy, which only works while no tag
                // sits inside the bracket command.
                lineText = lineText.Remove(pauseStartIndex, lengthEndIndex + 1); // Remove command from lineText
                taglessLine = taglessLine.Remove(lengthStartIndex, lengthEndIndex + 1);
                pauseStartIndex = lineText.IndexOf(leftBracket);
            }
            // The characters and their count are those shown, without the pause commands.
            lineCharacters = taglessLine.ToCharArray();
            numChars = lineCharacters.Length;
        }

        // Pauses before the already-revealed prefix are dropped. The keys are sorted, so the loop
        // can stop at the first one that is still ahead.
        if (hasLinePauses && initialVisibleCharacters > 0)
        {
            foreach (var pause in linePauses.ToList())
            {
                if (pause.Key < initialVisibleCharacters)
                    linePauses.Remove(pause.Key);
                else
                    break;
            }
        }

        TextBoxSetup(dxLine, lineText);

        dxIsVisible = true;
        textMesh.maxVisibleCharacters = initialVisibleCharacters;
        textMesh.ForceMeshUpdate();
        yield return null;

        float elapsedTime = 0;
        float elapsedPauseTime = 0;
        int newVisibleCharacters = 0;
        int numAdditionalCharacters = 0;

        if (!scriptedAdvance && inputMan.IsBeingTouched)
            ignoreFirstTouch = true;

        // The loop ends only when maxVisibleCharacters lands exactly on numChars.
        while (textMesh.maxVisibleCharacters != numChars)
        {
            // Increment Time
            if (!pauseDX)
            {
                arrivedAtPause = false;
                // A tap during the reveal jumps to the next scripted pause, or to the end of the
                // line if none are left. It does not finish the whole line in one go.
                if (AdvanceLine())
                {
                    elapsedTime = 0f;
                    grammaticalPauseNextChar = false;
                    if (hasLinePauses && linePauses.Count != 0)
                    {
                        arrivedAtPause = true;
                        var pauseKey = linePauses.First().Key;
                        newVisibleCharacters = pauseKey;
                        linePauses.Remove(pauseKey);
                    }
                    else
                        newVisibleCharacters = numChars;

                    textMesh.maxVisibleCharacters = newVisibleCharacters;
                }
                else
                {
                    elapsedTime += DeltaTime;
                    // Characters are rounded from accumulated time, so a frame adds nothing until
                    // half a character's worth has built up. At 30 cps that takes about 1/60 s.
                    // elapsedTime is reset only after at least one character is shown.
                    numAdditionalCharacters = Mathf.RoundToInt(charactersPerSecond * elapsedTime);
                    if (numAdditionalCharacters > 0)
                    {
                        elapsedTime = 0;
                        newVisibleCharacters = textMesh.maxVisibleCharacters + numAdditionalCharacters;

                        if (newVisibleCharacters > numChars)
                            newVisibleCharacters = numChars;

                        if (hasLinePauses && linePauses.Count != 0)
                        {
                            var currPause = linePauses.First();
                            if ((newVisibleCharacters) >= currPause.Key)
                            {
                                newVisibleCharacters = currPause.Key;
                                textMesh.maxVisibleCharacters = newVisibleCharacters;
                                arrivedAtPause = true;
                                textMesh.ForceMeshUpdate();
                                // Scripted pauses wait in real coroutine time. Taps and pauseDX
                                // are not checked until the wait ends.
                                yield return new WaitForSeconds(currPause.Value);
                                linePauses.Remove(currPause.Key);
                            }
                            else
                                textMesh.maxVisibleCharacters = newVisibleCharacters;
                        }
                        else
                            textMesh.maxVisibleCharacters = newVisibleCharacters;
                    }
                }

                textMesh.ForceMeshUpdate();
            }

            // grammatical pauses still delay when dx is pressed, but will pause for that amount of time and then continue.
            if (!AdvanceLine())
            {
                // IsGrammaticalPauseCharacter also stores the length of the matching pause in
                // grammaticalPauseTime, so it must be called before the wait below.
                if (grammaticalPauseNextChar || ((newVisibleCharacters > 0 && newVisibleCharacters - 1 < lineCharacters.Length &&
                    IsGrammaticalPauseCharacter(lineCharacters[newVisibleCharacters - 1]))))
                {
                    // If a closing quote follows the punctuation, the pause is put off until the
                    // quote is shown. That way the quote appears before the pause rather than
                    // after it.
                    if (!(newVisibleCharacters < lineCharacters.Length && lineCharacters[newVisibleCharacters] == '”'))
                    {
                        grammaticalPauseNextChar = false;
                        elapsedPauseTime = 0f;
                        while (!AdvanceLine() && elapsedPauseTime < grammaticalPauseTime)
                        {
                            elapsedPauseTime += DeltaTime;
                            yield return null;
                        }
                        // This character has had its pause; frames that show no new one skip it.
                        newVisibleCharacters = 0;
                    }
                    else if (newVisibleCharacters < lineCharacters.Length &&
                        lineCharacters[newVisibleCharacters] == '”')
                    {
                        grammaticalPauseNextChar = true;
                        yield return null;
                    }

                    // continue skips the frame yield at the bottom, because the pause branch has
                    // already yielded.
                    continue;
                }
            }

            yield return null;
        }

        lineComplete = true;
        // Without the icon, or while fading, the line finishes without waiting for a tap.
        if (willShowIcon && dxIsVisible && !dxIsFading)
        {
            if (!isLastLine)
                StartCoroutine(ShowIcon(iconContinue));
            else
                StartCoroutine(ShowIcon(iconEnd));

            while (!AdvanceLine())
                yield return null;

            if (clearLine)
            {
                if (isLastLine)
                    yield return StartCoroutine(FadeDX());
                else
                    Clear();
            }
            else if (isLastLine)
            {
                raisingAnchor = true;
                // Without clearing, the end icon rises 15 units while raisingAnchor is set.
                // Waiters use that flag to tell when the final line has been acknowledged.
                yield return StartCoroutine(iconEnd.MoveTo(new UnityEngine.Vector2(iconEnd.X, iconEnd.Y + 15), 0.5f, false));
                raisingAnchor = false;
            }
        }

        displayingLine = false;
    }

    private void TextBoxSetup(DXLine dxLine, string lineText)
    {
        textMesh.text = lineText;
        textMesh.ForceMeshUpdate();

        // Bold and italic font tags make TMP create sub-meshes. These must share the text's layer
        // to be drawn, and PositionIcon reads their bounds later.
        if (textMesh.textInfo.materialCount > 1)
        {
            submeshes = textMesh.gameObject.GetComponentsInChildren<TMP_SubMesh>();
            for (int x = 0; x < submeshes.Length; ++x)
            {
                submeshes[x].gameObject.layer = Layer;
            }
        }

        if (dxLine.XZone != null)
        {
            textBox.width = xZones[dxLine.XZone].Width;
            X = xZones[dxLine.XZone].X;
        }
        else
        {
            if (!Mathf.Approximately(X, 0f))
                X = 0f;
            if (!Mathf.Approximately(textBox.width, defaultTextBoxWidth))
                textBox.width = defaultTextBoxWidth;
        }
        textMesh.ForceMeshUpdate();

        if (dxLine.YZone != null)
        {
            Y = UICamera.Manager.InitialSize - yZones[dxLine.YZone];
            // Zones other than "Bottom" are anchored from the top, so each extra wrapped line
            // raises Y by lineSpacing. For example, 3 lines add 128.
            if (dxLine.YZone != "Bottom" && textMesh.textInfo.lineCount > 1) {
                Y += (textMesh.textInfo.lineCount - 1) * lineSpacing;
            }
        }
        else
        {
            Y = UICamera.Manager.InitialSize - dxLine.YPosition;
        }

        // Single lines and lines with explicit breaks are centered. Text that wraps on its own is
        // left-aligned.
        if (textMesh.textInfo.lineCount == 1 || lineText.Contains(newLine))
        {
            if (textMesh.alignment != TextAlignmentOptions.Top)
                textMesh.alignment = TextAlignmentOptions.Top;
        }
        else if (textMesh.alignment != TextAlignmentOptions.TopLeft)
            textMesh.alignment = TextAlignmentOptions.TopLeft;
    }

    private bool IsGrammaticalPauseCharacter(char character)
    {
        for (int x = 0; x < pauseCharacters.Length; ++x)
        {
            if (character == pauseCharacters[x])
            {
                grammaticalPauseTime = grammaticalPauseLengths[x];
                return true;
            }
        }

        return false;
    }

    private bool AdvanceLine()
    {
        // Input never advances a line while the pause menu is open. A scripted advance takes
        // priority over touch, and each AdvanceDX signal is used up once.
        if (!PauseMenu.Active)
        {
            if (scriptedAdvance)
            {
                if (manualAdvance)
                {
                    manualAdvance = false;
                    return true;
                }
            }
            else if (!dxIsFading)
            {
                if (inputMan.InputPhase == TouchPhase.Ended)
                {
                    // A touch already held when the line started would otherwise skip its reveal
                    // as soon as it lifts.
                    if (ignoreFirstTouch)
                    {
                        ignoreFirstTouch = false;
                        return false;
                    }
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Will not return until the user advances the line.
    /// </summary>
    public IEnumerator WaitForLineToAdvance()
    {
        while (!AdvanceLine())
            yield return null;
    }

    public void PauseDX()
    {
        pauseDX = true;
    }

    public void ResumeDX()
    {
        pauseDX = false;
    }

    public IEnumerator FadeDX()
    {
        if (!dxIsFading)
        {
            if (displayingLine || dxIsVisible || iconContinue.IsVisible || iconEnd.IsVisible)
            {
                dxIsFading = true;
                if (iconContinue.IsVisible)
                {
                    StartCoroutine(iconContinue.FadeOut(showHideTime));
                }
                else if (iconEnd.IsVisible)
                {
                    raisingAnchor = true;
                    yield return StartCoroutine(iconEnd.MoveTo(new UnityEngine.Vector2(iconEnd.X, iconEnd.Y + 15f), 0.5f, false));
                    raisingAnchor = false;
                    StartCoroutine(iconEnd.FadeOut(showHideTime));
                }

                yield return StartCoroutine(FadeOut(showHideTime));
                iconContinue.StopFading();
                Clear();
                dxIsFading = false;
                dxIsVisible = false;
            }
        }
    }

    public string RemoveTags(string text)
    {
        if (text.Length > 0)
        {
            int endTagIndex;
            int startTagIndex = text.IndexOf(lessThan);
            while (startTagIndex != -1)
            {
                // An unclosed '<' makes IndexOf return -1, so the removal length becomes negative
                // and throws.
                endTagIndex = text.IndexOf(greaterThan, startTagIndex) + 1;
                text = text.Remove(startTagIndex, endTagIndex - startTagIndex);
                startTagIndex = text.IndexOf(lessThan);
            }
        }

        return text;
    }

    public string FormatTags(string text)
    {
        if (text.Length > 0)
        {
            text = text.Replace(openItalicsTag, italicsFontTag);
            text = text.Replace(closeItalicsTag, closeFontTag);
            text = text.Replace(openBoldTag, boldFontTag);
            text = text.Replace(closeBoldTag, closeFontTag);
        }

        return text;
    }

    /// <summary>
    /// Resets all DX Variables to their default.  Stops all coroutines.  Called when exiting the main_menu and prologue scenes.
    /// </summary>
    public void Reset()
    {
        Clear();

        if (ieDisplayLine != null)
        {
            StopCoroutine(ieDisplayLine);
            ieDisplayLine = null;
        }

        StopAllCoroutines();
        CancelMove();

        // Booleans
        displayingLine = false;
        dxIsFading = false;
        arrivedAtPause = false;
        dxIsVisible = false;
        grammaticalPauseNextChar = false;
        ignoreFirstTouch = false;
        lineComplete = false;
        manualAdvance = false;
        pauseDX = false;
        raisingAnchor = false;
        scriptedAdvance = false;
        willShowIcon = true;
    }

    /// <summary>
    /// Clears saved data, text, icons and resets alpha back to the outro colors.
    /// </summary>
    public void Clear()
    {
        HideIcon(iconContinue);
        HideIcon(iconEnd);
        textMesh.text = string.Empty;
        textMesh.color = textColor;
        textMesh.ForceMeshUpdate();
        Position2D = Vector2.zero;
        currLineCode = string.Empty;
        grammaticalPauseNextChar = false;
    }

    /// <summary>
    /// Will not return until a 'pause' is encountered.
    /// </summary>
    public IEnumerator WaitForPause()
    {
        while (!arrivedAtPause)
        {
            if (linePauses != null && linePauses.Count != 0)
                yield return null;
            else
                break;
        }
    }
    public IEnumerator WaitForPauseToFinish()
    {
        while (arrivedAtPause)
        {
            yield return null;
        }
    }
    public IEnumerator WaitForLineToFinish()
    {
        if (displayingLine)
        {
            while (displayingLine)
                yield return null;
        }
        else
            yield break;
    }

    public IEnumerator WaitForCompleteLine()
    {
        if (!lineComplete)
        {
            while (!lineComplete)
                yield return null;
        }
        else
            yield break;
    }

    public IEnumerator WaitForRaisingAnchor()
    {
        if (displayingLine && !raisingAnchor)
        {
            while (displayingLine && !raisingAnchor)
                yield return null;
        }
        else
            yield break;
    }

    public IEnumerator WaitForFadeOut()
    {
        if (displayingLine)
        {
            if (!dxIsFading || raisingAnchor)
            {

                while (displayingLine && (!dxIsFading || raisingAnchor))
                    yield return null;

                yield break;
            }
        }

        yield break;
    }
    #endregion

    #region Private Methods

    private IEnumerator ShowIcon(Prop icon)
    {
        if (icon == iconContinue)
            StartCoroutine(icon.Rotate(Vector2.right, iconRotationSpeed));
        PositionIcon(icon);
        yield return StartCoroutine(icon.FadeIn(0.5f * Alpha, iconFadeTime));

        // This is set again here because it may have been cleared while the icon faded in.
        lineComplete = true;
    }

    private void PositionIcon(Prop icon)
    {
        // Sub-mesh glyphs can extend below the main text bounds. The lowest point decides where
        // the icon goes, iconYPadding below it.
        float lineMinHeight = textMesh.textBounds.min.y;

        if (textMesh.textInfo.materialCount > 1)
        {
            for (int x = 0; x < submeshes.Length; ++x)
            {
                float subMeshMinHeight = submeshes[x].mesh.bounds.min.y;
                if (subMeshMinHeight < lineMinHeight)
                    lineMinHeight = subMeshMinHeight;
            }
        }

        // The icon's Y is set relative to this prop's Y, so TextBoxSetup has to run first.
        icon.Y = Y + lineMinHeight - iconYPadding;
    }

    private void HideIcon(Prop icon)
    {
        icon.StopFading();
        icon.StopRotating();
        icon.CancelMove();
        icon.Alpha = 0f;
    }

    #endregion
}
