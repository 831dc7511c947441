using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/// <summary>
/// Pairs an array of lines with a Languages value.
/// </summary>
[Serializable]
public struct DialogueChunk
{
    public string[] Lines;
    public Languages Language;

    public DialogueChunk(string[] lines, Languages language)
    {
        Lines = lines;
        Language = language;
    }
}

public class DialogueManager : MonoBehaviour
{

    static public DialogueManager instance;

    [SerializeField] private float      m_TypingInterval;
    /// <summary>
    /// Serialized, but StartLine overwrites it for every line.
    /// </summary>
    [SerializeField] private float      m_TypingTimer;

    private char[]                      m_CurrentLineChars;
    private string                      m_CurrentLineString;
    /// <summary>
    /// Starts empty and only grows; StartLine adds a newline separator once it holds text.
    /// </summary>
    private string                      m_CurrentLineTyped = "";
    private int                         m_CurrentLineIndex;
    private TypingStates                _typingState;

    public GameObject   dialogueObject;
    public Text         dialogueText;

    [SerializeField] private AudioClip  _sfx;
    [SerializeField] private string[]   _dialogueLines;
    [SerializeField] private bool       canAdvance;
    [SerializeField] private bool       branches;
    [SerializeField] private bool       checkSuccess;
    [SerializeField] private bool       autoSuccess;
    private int index;
    [SerializeField] private bool       _captureInput;
    public bool                         CaptureInput => _captureInput;

    private AudioSource _audioSource;

    /// <summary>
    /// Keeps the first instance; any later one destroys its GameObject.
    /// </summary>
    private void Awake() {
        if(instance == null) {
            instance = this;
        }
        if (instance != this) {
            Destroy(this.gameObject);
        }
    }

    // Use this for initialization
    private void Start()
    {
        _audioSource = GetComponent<AudioSource>();
        // Stored on a 0–10 scale with a default of 6, which gives volume 0.6.
        var loadedVolume = PlayerPrefs.GetInt("SFX_volume", 6);
        _audioSource.volume = loadedVolume / 10f;
        
        StartSection();
    }

    private void Update()
    {
        // Checked first and followed by a return, so this press never also advances the dialogue.
        if (Input.GetButtonDown("Menu XBOX")) {
            dialogueText.text = "[LOADING]";
            SceneManager.LoadScene("Main");
            return;
        }

        if (Input.GetKeyDown(KeyCode.KeypadPlus)) {
            Screen.SetResolution(1440, 960, FullScreenMode.FullScreenWindow);
            PlayerPrefs.SetInt("res_x", 1);
            PlayerPrefs.SetInt("res_y", 1);
        }

        if (canAdvance) {
            // While typing, a key press only completes the current line. The next press moves on,
            // and past the last line the dialogue ends.
            if (Input.anyKeyDown) {
                if (_typingState == TypingStates.TYPING) {
                    PrintFullLine();
                }
                else {
                    index++;
                    if (index < _dialogueLines.Length) {
                        AdvanceDialogue();
                    }
                    else {
                        EndDialogue();
                    }
                }
            }
        }

        // Any state other than TYPING or IDLE throws.
        switch(_typingState)
        {
            case TypingStates.TYPING:
                if(Time.time > m_TypingTimer + m_TypingInterval)
                {
                    PrintNextLetter();
                    m_TypingTimer += m_TypingInterval;
                }
                break;
            default:
                throw new ArgumentOutOfRangeException();
            case TypingStates.IDLE:
                break;
        }
    }

    private void StartSection()
    {
        index = 0;
        AdvanceDialogue();
        canAdvance = true;
    }

    private void AdvanceDialogue()
    {
        _captureInput = true;
        StartLine();
    }

    public static string FormatString(string input) {
        // [YN] is expanded first so the control-type switch below maps its [Y] and [N].
        input = input.Replace("[YN]", "\n[Y] Yes   [N] No");

        // A control type not listed here leaves the tokens as written.
        switch (Settings.instance.CurrentControlType) {
            case ControlType.XBOX:
                input = input
                    .Replace("[Y]", "- A -")
                    .Replace("[N]", "- B -")
                    .Replace("[JUMP]", "{")
                    .Replace("[DASH]", "|")
                    .Replace("[GRAPPLE]", "Right Bumper")
                    .Replace("[0]", "{")
                    .Replace("[1]", "|")
                    .Replace("[2]", "¡")
                    .Replace("[ATTACKA]", "}")
                    .Replace("[ATTACKB]", "¡");
                break;
            case ControlType.KEYBOARD:
                input = input
                    .Replace("[Y]", "- Z -")
                    .Replace("[N]", "- X -")
                    .Replace("[JUMP]", "- Z -")
                    .Replace("[DASH]", "- X -")
                    .Replace("[GRAPPLE]", "- C -")
                    .Replace("[0]", "- Z -")
                    .Replace("[1]", "- X -")
                    .Replace("[2]", "- C -")
                    .Replace("[ATTACKA]", "- X -")
                    .Replace("[ATTACKB]", "- S -");
                break;
            case ControlType.PS4:
                input = input
                    .Replace("[Y]", " X ")
                    .Replace("[N]", " O ")
                    .Replace("[JUMP]", "{")
                    .Replace("[DASH]", "|")
                    .Replace("[GRAPPLE]", " R1 ")
                    .Replace("[0]", "{")
                    .Replace("[1]", "|")
                    .Replace("[2]", "¡")
                    .Replace("[ATTACKA]", "}")
                    .Replace("[ATTACKB]", "¡");
                break;
        }
        
        // Handles literal backslash-n pairs in the text: a space on either side is dropped, then
        // the pair becomes a real newline. "Hi \n there" becomes Hi, a newline, then there.
        input = input
            .Replace(" \\n", "\\n")
            .Replace("\\n ", "\\n")
            .Replace("\\n", "\n");

        return input;
    }

    private void PrintNextLetter()
    {
        // Spaces print silently.
        if (m_CurrentLineChars[m_CurrentLineIndex] != ' ') {
            PlaySFX();
        }

        m_CurrentLineTyped += m_CurrentLineChars[m_CurrentLineIndex];
        ++m_CurrentLineIndex;

        dialogueText.text = m_CurrentLineTyped;

        if (m_CurrentLineIndex >= m_CurrentLineChars.Length)
        {
            _typingState = TypingStates.IDLE;
        }
    }

    private void PlaySFX()
    {
        _audioSource.clip = _sfx;
        // A random pitch between 0.9 and 1.1 varies each blip.
        _audioSource.pitch = UnityEngine.Random.Range(.9f, 1.1f);
        _audioSource.Play();
    }

    private void PrintFullLine() {
        // Appends only the untyped rest of the line from the current index, so nothing already
        // shown is repeated.
        m_CurrentLineTyped += m_CurrentLineString.Substring(m_CurrentLineIndex);
        dialogueText.text = m_CurrentLineTyped;
        _typingState = TypingStates.IDLE;
    }

    private void StartLine ()
    {
        m_CurrentLineIndex = 0;
        
        if (m_CurrentLineTyped.Length > 0) {
            m_CurrentLineTyped += "\n";
        }

        m_CurrentLineString = _dialogueLines[index];
        m_CurrentLineChars = m_CurrentLineString.ToCharArray();
        
        _typingState = TypingStates.TYPING;
        // Set one interval in the past so the first letter prints on the next Update.
        m_TypingTimer = Time.time - m_TypingInterval;
    }

    private void EndDialogue()
    {
        dialogueText.text = "[LOADING]";
        SceneManager.LoadScene("Main");
    }
}
