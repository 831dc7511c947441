/*
 * Checks the typed intro dialogue, its window and skip keys, prompt formatting per control type,
 * and the leaderboard pages. Intro registers a Main scene whose load sets _mainLoaded. It then
 * builds an active DialogueManager that types one character per 0.1 s, so each character takes six
 * frames.
 */
using Steamworks;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static World;

/// <summary>The intro dialogue and the leaderboard screen.</summary>
public class ScreenTests
{
    /// <summary>
    /// Static so the scene callback can set it; Intro clears it before each run.
    /// </summary>
    private static bool _mainLoaded;

    private static Text Intro(params string[] lines)
    {
        Reset();
        _mainLoaded = false;
        Host.Scene("Main", () => _mainLoaded = true);
        var box = Make("Dialogue");
        box.AddComponent<AudioSource>();
        var dialogue = Add<DialogueManager>(box, "m_TypingInterval", 0.1f, "_sfx", new AudioClip { name = "type" }, "_dialogueLines", lines);
        dialogue.dialogueText = Make("Text", 0, 0, box).AddComponent<Text>();
        box.SetActive(true);
        return dialogue.dialogueText;
    }

    [Fact]
    public void TheIntroTypesEachLineAdvancesOnAKeyAndLoadsMain()
    {
        var text = Intro("Hi there", "Bye");
        PlayerPrefs.SetInt("SFX_volume", 8);
        var audio = text.transform.parent.GetComponent<AudioSource>();
        Frames(2);
        Assert.Equal("H", text.text);
        // A stored SFX volume of 8 is asserted to play at 0.8.
        Assert.Equal(0.8f, audio.volume);
        Assert.Equal("type", audio.clip.name);
        Until(() => text.text == "Hi");
        audio.pitch = 5;
        Until(() => text.text == "Hi ");
        // The pitch forced to 5 survives the typed space and is set back near 1 by the next
        // letter.
        Assert.Equal(5, audio.pitch);
        Until(() => text.text == "Hi t");
        Assert.InRange(audio.pitch, 0.9f, 1.1f);
        // Map and Fire held on one frame complete the line at once; the reads after it show Map is
        // not reported but Fire is.
        Frames(1, "Map", "Fire");
        Assert.False(U.GetButton(ButtonType.MAP));
        Assert.True(U.GetButton(ButtonType.FIRE, false));
        Assert.Equal("Hi there", text.text);
        // Z is held only on alternate frames, so each press starts afresh. The first press starts
        // the next line, the second completes it, and the third loads Main.
        Frames(1);
        Frames(1, "Z");
        Frames(1);
        Assert.Equal("Hi there\nB", text.text);
        Frames(1, "Z");
        Frames(1);
        Assert.Equal("Hi there\nBye", text.text);
        Assert.False(_mainLoaded);
        Frames(1, "Z");
        Assert.Equal("[LOADING]", text.text);
        Assert.True(_mainLoaded);
    }

    [Fact]
    public void TheIntroSetsTheWindowOnKeypadPlusAndSkipsOnMenu()
    {
        Intro("Hello");
        Frames(1, "KeypadPlus");
        // KeypadPlus sets a 1440 by 960 full-screen window and stores 1 under res_x.
        Assert.Equal((1440, 960, FullScreenMode.FullScreenWindow), (UnityEngine.Screen.width, UnityEngine.Screen.height, UnityEngine.Screen.fullScreenMode));
        Assert.Equal(1, PlayerPrefs.GetInt("res_x"));
        Assert.False(_mainLoaded);
        Frames(1, "Menu XBOX");
        Assert.True(_mainLoaded);
    }

    [Fact]
    public void FormatStringShowsThePromptsOfTheCurrentControls()
    {
        Reset();
        var settings = Add<Settings>(Make("Settings"), "_currentControlType", ControlType.KEYBOARD);
        settings.gameObject.SetActive(true);
        // The literal backslash-n becomes a newline with the spaces beside it dropped, and each
        // bracketed token is replaced by the current control's prompt.
        Assert.Equal("Press - Z - to jump\n- X - to dash", DialogueManager.FormatString("Press [JUMP] to jump \\n [DASH] to dash"));
        Host.Set(settings, "_currentControlType", ControlType.XBOX);
        Assert.Equal("Sure?\n- A - Yes   - B - No", DialogueManager.FormatString("Sure?[YN]"));
        Host.Set(settings, "_currentControlType", ControlType.PS4);
        Assert.Equal("Hold  R1 ", DialogueManager.FormatString("Hold [GRAPPLE]"));
    }

    [Fact]
    public void TheLeaderboardScreenShowsTheUploadedRunsInRankOrder()
    {
        Reset();
        Build();
        Frames(1);
        Frames(1, "Horizontal=1");
        // Title stays empty until a score is uploaded, and a practice-mode upload leaves it empty.
        Assert.Equal("", Title.text);
        Game.ActivatePracticeMode();
        SteamFriends.SignIn("practiser");
        Game.LeaderboardUi.UploadScore(500, false);
        Assert.Equal("", Title.text);

        Reset();
        Build();
        Host.Set(Settings.instance, "_debug", true);
        Frames(1);
        SteamFriends.SignIn("developer");
        Game.LeaderboardUi.UploadScore(1000, false);
        // A debug-mode upload shows CREDITS with no arrows; once an ordinary run is uploaded, the
        // page gets arrows.
        Assert.Equal("CREDITS", Title.text);
        Host.Set(Settings.instance, "_debug", false);
        SteamFriends.SignIn("alice");
        Game.LeaderboardUi.UploadScore(5000, false);
        Assert.Equal("< CREDITS >", Title.text);
        SteamFriends.SignIn("bob");
        Game.LeaderboardUi.UploadScore(3000, false);
        Frames(1);
        Frames(1, "Horizontal=1");
        Assert.Equal("< GLOBAL >", Title.text);
        // Rows[0] holds ranks, Rows[1] times and Rows[2] names, one entry per place. 3000 shows as
        // 00:03.000, so scores are milliseconds, and the lower time ranks first.
        Assert.Equal(new[] { "1.", "00:03.000", "bob", "2.", "00:05.000", "alice" },
            new[] { Rows[0][0].text, Rows[1][0].text, Rows[2][0].text, Rows[0][1].text, Rows[1][1].text, Rows[2][1].text });
        // Holding Horizontal without the empty frame in between does not turn the page again.
        Frames(1, "Horizontal=1");
        Assert.Equal("< GLOBAL >", Title.text);
        foreach (var title in new[] { "< LOCAL >", "< FRIENDS >", "< CREDITS >" })
        {
            Frames(1);
            Frames(1, "Horizontal=1");
            Assert.Equal(title, Title.text);
        }
        Frames(1);
        Frames(1, "Horizontal=-1");
        Assert.Equal("< FRIENDS >", Title.text);
        Assert.Equal(new[] { "bob", "" }, new[] { Rows[2][0].text, Rows[2][1].text });

        Game.LeaderboardUi.UploadScore(4000, true);
        Frames(1);
        Frames(1, "Horizontal=1");
        // A score uploaded with true adds a GLOBAL 100% page, reached next from FRIENDS here, and
        // it lists 4000 as its first time.
        Assert.Equal("< GLOBAL 100% >", Title.text);
        Assert.Equal("00:04.000", Rows[1][0].text);
    }
}
