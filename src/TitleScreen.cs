/*
 * Runs the whole title sequence as one drawable game component. It plays an attract intro in which
 * the minigames, running in demo render targets, fly across the screen, gather into a grid and
 * then scroll past. It also draws an animated logo, the press-start prompt, and the menus
 * registered with MenuEngine. Over the menu it shows how-to-play, high-score and player-selection
 * overlays, then fades out and hands the chosen settings to GameControl.startGame. All state is
 * static. pressStartZoom is the master frame counter that Update advances and that
 * updateMinigames, drawLogo and Draw read. Each overlay has its own counter, checked before the
 * menu flow in Update. Options are kept in MainStorage and saved through the Storage component.
 * returnToTitleScreen rewinds everything to one of three entry points.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace MinigameMarathon
{
    /// <summary>
    /// A single DrawableGameComponent drives the title screen. Update and Draw act only while
    /// Game1.gameState is TitleScreen. The static helpers are also used as MenuEngine and Storage
    /// callbacks.
    /// </summary>
    public class TitleScreen : DrawableGameComponent
    {
        /// <summary>
        /// This value is written into both ends of MainStorage and is also passed to
        /// storage.addFilename along with main.dat.
        /// </summary>
        private const int uniqueCode = 2387449;
        /// <summary>
        /// These are the dimensions of the logo colour grid read from the "logo" content asset. The
        /// first index (60) is drawn vertically and the second (193) horizontally. Update and Draw
        /// also reuse the value 60 as the frame length of each how-to-play page and of the scores
        /// screen.
        /// </summary>
        private const int galnonorSoftwareLogoLength0 = 60;
        private const int galnonorSoftwareLogoLength1 = 193;
        private const float galnonorSoftwareLogoYOffset = 75;
        /// <summary>
        /// This is the pressStartZoom value at which the first intro minigame activates. The intro
        /// itself begins at -2000, so the first game appears 100 frames after the title music
        /// starts.
        /// </summary>
        private const int startOfMinigameIntro = -1900;
        /// <summary>
        /// The first this-many intro slots are filled only from firstPhaseIntroPossibleMinigames.
        /// </summary>
        private const int firstPhaseIntroMinigames = 4;
        /// <summary>
        /// This is the starting on-screen time, in frames, for intro minigames. Each later one is
        /// shortened by the adjustment factor. It is also the full lifetime of each card in the
        /// scrolling phase.
        /// </summary>
        private const int timeMinigameStaysOnScreen = 240;
        /// <summary>
        /// This is the starting gap, in frames, between intro minigames. Update also uses it as the
        /// 120-frame period for checking whether the game has regained the media player.
        /// </summary>
        private const int timeBetweenActiveMinigames = 120;
        /// <summary>
        /// After each intro slot, the stay time is multiplied by this factor and truncated, with a
        /// floor of 30 frames. The gap uses its own factor, with a floor of 15 frames.
        /// </summary>
        private const float timeMinigameStaysOnScreenAdjustment = 0.9f;
        private const float timeBetweenActiveMinigamesAdjustment = 0.9f;
        /// <summary>
        /// Passed to MenuEngine.MenuItemsFormat when the menu engine is created.
        /// </summary>
        private const int allMinigamesOnScreenFrames = 300;

        /// <summary>
        /// Offsets of each logo letter from logoPosition, given as top-left corners. The
        /// constructor converts them to letter centres, because the letters are drawn with a
        /// centred origin.
        /// </summary>
        private static Vector2[] logoLetterPositions = new Vector2[]{new Vector2(96, 0), new Vector2(268, 4), new Vector2(308, 0), new Vector2(412, 4),
            new Vector2(451, 0), new Vector2(556, 0), new Vector2(661, 0), new Vector2(831, 0), new Vector2(64, 145), new Vector2(233, 145),
            new Vector2(341, 145), new Vector2(439, 145), new Vector2(528, 145), new Vector2(650, 152), new Vector2(754, 145), new Vector2(859, 145)};
        private static readonly Vector2 logoPosition = new Vector2(108, 44);
        /// <summary>
        /// These are indices into GameControl.miniGames. The constructor shuffles them into the
        /// first four intro slots.
        /// </summary>
        private static readonly int[] firstPhaseIntroPossibleMinigames = new int[]{2, 16, 20, 24};//bricks, platform, snake, tennis
        /// <summary>
        /// Grid centres for the gathered-minigame phase, indexed by minigame index rather than by
        /// intro slot. The layout is rows of 7, 7, 4, 4, 2 and 2. Columns are 146 pixels apart and
        /// rows 78 pixels apart, which matches a scale of 0.1622 on the 900×480 playing area.
        /// </summary>
        private static readonly int[] minigameIntroX = new int[]{202, 348, 494, 640, 785, 931, 1077,
            202, 348, 494, 640, 785, 931, 1077,
             421, 567, 713, 859,
             421, 567, 713, 859, 567, 713, 567, 713};
        private static readonly int[] minigameIntroY = new int[]{321, 321, 321, 321, 321, 321, 321,
            399, 399, 399, 399, 399, 399, 399,
             477, 477, 477, 477,
             243, 243, 243, 243, 165, 165, 555, 555};
        /// <summary>
        /// Phase-one intro cards fade according to their distance from this point.
        /// </summary>
        private static readonly Vector2 screenCentre = new Vector2(640, 360);

        /// <summary>
        /// Two pages of paragraphs. Each outer element is one how-to-play page, shown for 60 frames
        /// of howToPlayCounter.
        /// </summary>
        private static readonly string[][] howToPlayInstructions = new string[2][]{new string[]{
            "Minigame Marathon consists of a series of 26 minigames which can be played at four difficulty levels. Each minigame can be controlled by using only the left stick (or D-Pad) on your controller. Each game takes only a few seconds, and results in either a pass or fail, depending on whether you complete the game's objective.",
            "You have three attempts at each minigame, and must try to pass each one within these attempts. All the games have different objectives, but are easy to pick up if you follow these simple rules:",
            "Anything green you control with the left stick or D-Pad.",
            "Anything yellow is your target that you must navigate towards to pass the minigame.",
            "Anything red will cause the minigame to be failed and must be avoided.",},
            new string[]{
            "As well as trying to pass all the minigames, you must also try to do them as quickly as possible. In multiplayer mode, each player is awarded points depending on how many attempts it took them and how quickly the minigames were completed.",
            "To gain those crucial seconds you can speed things up a little bit. Press and hold the {a} button at any time to fast-forward a minigame, but only when it is safe to do so!",
            "You can also press the {b} button to abandon an attempt at a minigame (and automatically fail) if you are stuck.",
            "The game keeps track of your best times at each difficulty, and those with an Xbox Live Gold Account can share their online times with others."}};
        /// <summary>
        /// Parallel to howToPlayInstructions: each paragraph has one colour, and every wrapped line
        /// of that paragraph inherits it.
        /// </summary>
        private static readonly Color[][] howToPlayInstructionsColours = new Color[2][]{new Color[]{
            Color.White, Color.White, Color.LimeGreen, Color.Yellow, Color.Tomato},
            new Color[]{
                Color.White, Input.buttonAColour, Input.buttonBColour, Color.White}};

        /// <summary>
        /// Scoreboard titles indexed by onlineScoresScoreboardIndex, from 0 to 3. The shoulder
        /// buttons wrap through them.
        /// </summary>
        private static readonly string[] difficulties = new string[]{
            "{lb} Difficulty: Easy {rb}", "{lb} Difficulty: Tricky {rb}", "{lb} Difficulty: Devious {rb}", "{lb} Difficulty: Rock Hard {rb}"};
        
        private static readonly string[] playerNumberStrings = new string[]{"Player 1", "Player 2", "Player 3", "Player 4"};
        /// <summary>
        /// Each player row on the selection screen shows the guide-button glyph with its own index.
        /// </summary>
        private static readonly string[] guideButtonStrings = new string[]{"{g0}", "{g1}", "{g2}", "{g3}"};
        
        private static Game game;
        private static Song titleSong;
        /// <summary>
        /// Several slots share one texture. The constructor fills shared entries by copying an
        /// earlier, already-loaded slot.
        /// </summary>
        private static Texture2D[] logoLetters = new Texture2D[logoLetterPositions.Length];
        private static Vector2[] logoLetterCentres = new Vector2[logoLetterPositions.Length];
        /// <summary>
        /// Master title timeline, advanced once per Update. -2000 is the start of the intro, with
        /// the title song at -1999 and the minigame intro from -1900. 0 is the press-start screen,
        /// which waits for a controller. From 1 to 30 is the zoom into the main menu, and 30 is the
        /// menu itself. Backing out of the main menu negates the value to -30 so it counts back up
        /// to 0.
        /// </summary>
        private static int pressStartZoom;
        /// <summary>
        /// When this is 0 no game is starting. startGame sets it to 1; it then counts to 60 while
        /// the music fades, and GameControl.startGame runs at 60.
        /// </summary>
        private static int fadeOut;
        /// <summary>
        /// The order in which the 26 minigames appear in the intro. It is a permutation of 0 to 25,
        /// built in the constructor.
        /// </summary>
        private static int[] introMinigamesOrder = new int[26];
        /// <summary>
        /// Intro activation and deactivation frames, on the pressStartZoom scale, for each intro
        /// slot.
        /// </summary>
        private static int[] introStartFrames = new int[26];
        private static int[] introEndFrames = new int[26];
        /// <summary>
        /// Frames elapsed in the endless scrolling phase. It advances only while pressStartZoom is
        /// above -300 and is reset by returnToTitleScreen.
        /// </summary>
        private static int minigameScrollFrame;
        /// <summary>
        /// Per-minigame frame count since that game's card last began scrolling. It is indexed by
        /// minigame index and sets the card's vertical position.
        /// </summary>
        private static int[] minigameScrollFrames = new int[26];
        /// <summary>
        /// How-to-play overlay clock. 0 means hidden. Each page takes 60 frames and pauses at its
        /// frame 30 until a button is pressed.
        /// </summary>
        private static int howToPlayCounter;
        /// <summary>
        /// Scores overlay clock: 0 means hidden, it runs from 1 to 60, and it pauses at 30.
        /// </summary>
        private static int viewOnlineAndLocalScoresCounter;
        /// <summary>
        /// Each page's paragraphs, flattened into display lines. An empty string marks the gap
        /// after each paragraph.
        /// </summary>
        private static List<string>[] howToPlayInstructionsSplit = new List<string>[howToPlayInstructions.Length];
        private static List<Color>[] howToPlayInstructionsColoursSplit = new List<Color>[howToPlayInstructions.Length];
        private static int onlineScoresScoreboardIndex;
        private static bool onlineScoresGlobal;
        private static int onlineScoresPage;
        private static int onlineScoresTotalPages;
        /// <summary>
        /// Prebuilt "page i+1 of j+1" strings. Only entries with j ≥ i are filled. Draw reads
        /// [onlineScoresPage, onlineScoresTotalPages - 1].
        /// </summary>
        private static string[,] onlineScoresPageHeaders = new string[25, 25];
        private static Color[,] galnonorSoftwareLogo = new Color[galnonorSoftwareLogoLength0, galnonorSoftwareLogoLength1];
        /// <summary>
        /// Per-pixel alpha multiplier for the logo, derived from each pixel's brightness.
        /// </summary>
        private static float[,] galnonorSoftwareLogoAlphaTransition = new float[galnonorSoftwareLogoLength0, galnonorSoftwareLogoLength1];
        /// <summary>
        /// The number of players chosen on the Start Game menu, from 1 to 4. It decides the
        /// difficulty and order fields used at game start, and how many rows the selection screen
        /// shows.
        /// </summary>
        private static int selectedPlayers;
        /// <summary>
        /// Counts option-change callbacks since the current menu was entered. checkGameSettingsSave
        /// and checkOptionsSave compare it with the number of selectable items on their menu.
        /// </summary>
        private static int saveRequired;
        /// <summary>
        /// Settings loaded from and saved to main.dat through storage. loadMainStorage replaces it
        /// and saveMainStorage returns it.
        /// </summary>
        public static MainStorage mainStorage;
        /// <summary>
        /// The index that storage.addFilename returned for main.dat. storage.save needs it.
        /// </summary>
        public static int storageFileIndex;
        public static Storage storage;
        public static SoundEffect menuSelectSound;
        /// <summary>
        /// Player-selection overlay clock. It runs from 1 to 30 (slide-in, then waiting for
        /// players), then 31 to 60 (ready prompt), then 61 to 90 (leaving). It pauses at every
        /// multiple of 30.
        /// </summary>
        private static int selectPlayersCounter;
        private static Texture2D splitScreensImage;
        /// <summary>
        /// Set when B or Back is pressed on the selection screen. On reaching 60 or 90 the overlay
        /// then returns to the menu instead of starting a game.
        /// </summary>
        private static bool backFromPlayerSelection;
        /// <summary>
        /// Strings "0" to "500". The score rows read these instead of calling ToString each frame.
        /// 25 pages of 20 rows need ranks up to 500.
        /// </summary>
        private static string[] numbers = new string[501];
        /// <summary>
        /// Set once the intro has either been skipped with Start/A or reached frame -15. After
        /// that, Start/A no longer skips.
        /// </summary>
        private static bool playedPressStartSound = false;
        /// <summary>
        /// The value of MediaPlayer.GameHasControl at the last 120-frame check. A change from false
        /// to true restarts the title song.
        /// </summary>
        private static bool gameHasControlOfMediaPlayer = true;

        /// <summary>
        /// The persisted settings record written to main.dat. The extra fields are not read
        /// anywhere in this class.
        /// </summary>
        public struct MainStorage
        {
            /// <summary>
            /// Matches uniqueCodeBottom. Both hold uniqueCode whenever the record is built with
            /// this constructor.
            /// </summary>
            public int uniqueCodeTop;

            public int singlePlayerDifficulty;
            public int multiplayerDifficulty;
            public int singlePlayerGameOrder;
            public int multiplayerGameOrder;
            public int musicVolume;
            public int soundEffectsVolume;
            public bool showInstructions;

            public int totalPuzzlesPassed;
            public int totalPuzzlesFailed;
            public int totalGamesPassed;
            public int totalGamesFailed;

            public bool extraBool1;
            public bool extraBool2;
            public bool extraBool3;
            public bool extraBool4;
            public bool extraBool5;

            public int extraInt1;
            public int extraInt2;
            public int extraInt3;
            public int extraInt4;
            public int extraInt5;

            public long extraInt641;
            public long extraInt642;
            public long extraInt643;
            public long extraInt644;
            public long extraInt645;

            public string extraString1;
            public string extraString2;
            public string extraString3;
            public string extraString4;
            public string extraString5;

            public int uniqueCodeBottom;

            /// <summary>
            /// The bool argument is not read. Calling this constructor rather than
            /// default(MainStorage) is what gives volumes of 50, instructions on, and empty rather
            /// than null extra strings.
            /// </summary>
            public MainStorage(bool newInstance)
            {
                uniqueCodeTop = uniqueCode;

                singlePlayerDifficulty = 0;
                multiplayerDifficulty = 0;
                singlePlayerGameOrder = 0;
                multiplayerGameOrder = 0;
                musicVolume = 50;
                soundEffectsVolume = 50;
                showInstructions = true;

                totalPuzzlesPassed = 0;
                totalPuzzlesFailed = 0;
                totalGamesPassed = 0;
                totalGamesFailed = 0;

                extraBool1 = false;
                extraBool2 = false;
                extraBool3 = false;
                extraBool4 = false;
                extraBool5 = false;

                extraInt1 = 0;
                extraInt2 = 0;
                extraInt3 = 0;
                extraInt4 = 0;
                extraInt5 = 0;

                extraInt641 = 0;
                extraInt642 = 0;
                extraInt643 = 0;
                extraInt644 = 0;
                extraInt645 = 0;

                extraString1 = "";
                extraString2 = "";
                extraString3 = "";
                extraString4 = "";
                extraString5 = "";

                uniqueCodeBottom = uniqueCode;
            }
        }

        /// <summary>
        /// Builds the intro storyboard and the wrapped instruction lines, loads the song, logo and
        /// sounds, and registers every title menu with a new MenuEngine. It then adds the Storage
        /// component for main.dat and picks a random intro order. Game1.loadProgress is raised
        /// between stages. logoLetterPositions is shifted in place, so running this constructor
        /// again would add the centres a second time.
        /// </summary>
        public TitleScreen(Game game)
            : base(game)
        {
            //store some variables
            TitleScreen.game = game;

            //create some minigame storyboard variables
            introStartFrames[0] = startOfMinigameIntro;
            // The first slot stays on screen for the full 240 frames: -1900 + 240.
            introEndFrames[0] = -1660;
            // These locals shadow the constants so they can shrink as the loop runs. The second
            // local deliberately has the same name as the constant, which is why the constant is
            // qualified with TitleScreen.
            int timeMinigamesStaysOnScreen = timeMinigameStaysOnScreen;
            int timeBetweenActiveMinigames = TitleScreen.timeBetweenActiveMinigames;
            // Example: slot 1 starts 120 frames after slot 0, at -1780, and ends 240 frames later,
            // at -1540. Slot 2 then uses a gap of 108 and a stay of 216, so the appearances speed
            // up toward the end.
            for (int i = 1; i < 26; i++)
            {
                introStartFrames[i] = introStartFrames[i - 1] + timeBetweenActiveMinigames;
                introEndFrames[i] = introStartFrames[i] + timeMinigamesStaysOnScreen;

                // MathHelper.Max works on floats, so the result is cast back to int. The floors
                // stop later slots shrinking to nothing.
                timeMinigamesStaysOnScreen = (int)MathHelper.Max((int)(timeMinigamesStaysOnScreen * timeMinigameStaysOnScreenAdjustment), 30);
                timeBetweenActiveMinigames = (int)MathHelper.Max((int)(timeBetweenActiveMinigames * timeBetweenActiveMinigamesAdjustment), 15);
            }

            //split up the how to play instruction strings into multiple strings
            for (int i = 0; i < howToPlayInstructions.Length; i++)
            {
                // Both lists are appended in step, so line k of a page always has its colour at
                // index k.
                howToPlayInstructionsSplit[i] = new List<string>();
                howToPlayInstructionsColoursSplit[i] = new List<Color>();
                for (int j = 0; j < howToPlayInstructions[i].Length; j++)
                {
                    // splitText returns the paragraph as an array of lines. Each line becomes its
                    // own entry, so Draw can advance 30 pixels per line.
                    string[] wrappedLines = Text.splitText(howToPlayInstructions[i][j], 0, 1024, 1);
                    for (int k = 0; k < wrappedLines.Length; k++)
                    {
                        howToPlayInstructionsSplit[i].Add(wrappedLines[k]);
                        howToPlayInstructionsColoursSplit[i].Add(howToPlayInstructionsColours[i][j]);
                    }
                    // The blank separator after each paragraph is drawn as a 20-pixel gap, not as
                    // text.
                    howToPlayInstructionsSplit[i].Add("");
                    howToPlayInstructionsColoursSplit[i].Add(Color.White);
                }
            }

            //create the page headers array
            for (int i = 0; i < onlineScoresPageHeaders.GetLength(0); i++)
                for (int j = i; j < onlineScoresPageHeaders.GetLength(1); j++)
                    onlineScoresPageHeaders[i, j] = "Showing Page {lt} " + (i + 1) + " of " + (j + 1) + " {rt}";

            //create the numbers array
            for (int i = 0; i < numbers.Length; i++)
                numbers[i] = i.ToString();

            //load initial stuff
            Game1.loadProgress = 0.5662f;
            // The title song is loaded here but first played at pressStartZoom -1999, or by
            // returnToTitleScreen.
            titleSong = game.Content.Load<Song>("audio\\title");

            //load the logo letter images
            Game1.loadProgress = 0.5688f;
            // The reused slots (3, 6, 8, 9, 11 and 15) each copy a lower index. That earlier slot
            // has already been loaded by the time the loop reaches them.
            for (int i = 0; i < logoLetterPositions.Length; i++)
            {
                if (i == 3)
                    logoLetters[i] = logoLetters[1];
                else if (i == 6 || i == 8)
                    logoLetters[i] = logoLetters[0];
                else if (i == 9 || i == 11)
                    logoLetters[i] = logoLetters[5];
                else if (i == 15)
                    logoLetters[i] = logoLetters[2];
                else
                    logoLetters[i] = game.Content.Load<Texture2D>("images\\logo\\" + i);
                // The centre serves as the rotation and scale origin when drawing, so letters spin
                // and pulse about their middle.
                logoLetterCentres[i] = new Vector2(logoLetters[i].Width / 2f, logoLetters[i].Height / 2f);

                // Converts the stored top-left offset to the letter's centre, which matches the
                // centred origin used in drawLogo.
                logoLetterPositions[i] += logoLetterCentres[i];
            }

            //load split screen suggesting image
            splitScreensImage = game.Content.Load<Texture2D>("images\\splitscreens");

            //load logo images
            Game1.loadProgress = 0.6544f;
            // The asset holds three bytes (R, G, B) per cell, in the same nested order as the
            // loops: 60 × 193 × 3 bytes. Colours built this way are opaque, which is what the
            // Color.Black comparison in drawGalnonorSoftwareLogo relies on.
            byte[] logoBytes = game.Content.Load<byte[]>("logo");
            int logoBytesCounter = 0;
            for (int i = 0; i < galnonorSoftwareLogoLength0; i++)
            {
                for (int j = 0; j < galnonorSoftwareLogoLength1; j++)
                {
                    galnonorSoftwareLogo[i, j] = new Color(logoBytes[logoBytesCounter++], logoBytes[logoBytesCounter++], logoBytes[logoBytesCounter++]);
                    // The alpha comes from the pixel's R+G+B sum placed on a 0 to 384 range, so
                    // darker pixels are drawn fainter.
                    galnonorSoftwareLogoAlphaTransition[i, j] = UsefulStuff.transition(0, 384, galnonorSoftwareLogo[i, j].R + galnonorSoftwareLogo[i, j].G + galnonorSoftwareLogo[i, j].B,
                        false, false);
                }
            }

            //load menu select sound
            Game1.loadProgress = 0.6735f;
            menuSelectSound = game.Content.Load<SoundEffect>("audio\\menuselect");
            // The component is added before any addMenu call, because the static MenuEngine
            // helpers below register into it.
            Game1.addComponent(game, new MenuEngine(game, new MenuEngine.MenuSettings(20, 4, game.Content.Load<SoundEffect>("audio\\menumove"),
                menuSelectSound, "{g0}{a} Select {b} Back", "{g0}{lb}/{rb} Select {b} Back", 1), new MenuEngine.MenuTitleFormat(1, 1000640, 335, 0, 360, Color.CornflowerBlue),
                new MenuEngine.MenuItemsFormat(1, 1000640, 375, 0, 40, -300, allMinigamesOnScreenFrames, 360, 360, Color.White, new Color(176, 176, 255)),
                new MenuEngine.MenuDescriptionFormat(0, 1000640, 605, 0, 130, Color.CornflowerBlue, 22, 28, true, 20, new Color(176, 176, 255))));

            //add the various menus that are active on the title screen
            MenuEngine.addMenu("Main Menu", 0, 0, "", "");
            // Each item gives its display text, a description, and the menu to move to, where
            // non-empty. Optional callbacks follow. Items gated by trial mode pass a message
            // callback next to the notInTrialMode predicate.
            MenuEngine.addMenuItem("Main Menu", "Start Game", "Start a single-player or multiplayer game.", "Start Game", null, null, null, false, false);
            MenuEngine.addMenuItem("Main Menu", "Online/Local High Scores", "View the online/local high scores.", "", viewOnlineAndLocalScores, triedToViewOnlineScoresInTrialMode, notInTrialMode, false, false);
            MenuEngine.addMenuItem("Main Menu", "How to Play", "View the game instructions.", "", howToPlay, null, null, false, false);
            MenuEngine.addMenuItem("Main Menu", "Options", "Configure the game options.", "Options", goToOptionsMenu, null, null, false, false);
            MenuEngine.addMenuItem("Main Menu", "Return to XBox 360 Dashboard", "Quit the game and return to the XBox 360 Dashboard.", "", exitGame, null, null, true, false);

            MenuEngine.addMenu("Start Game", 0, 0, "Return to Main Menu", "");
            // startOnePlayerGame clears controllers and sets selectedPlayers to 1. Single Player
            // Options then starts the game directly, with no selection screen.
            MenuEngine.addMenuItem("Start Game", "One Player", "Start a one-player game.", "Single Player Options", startOnePlayerGame, null, null, false, false);
            MenuEngine.addMenuItem("Start Game", "Two Players", "Start a two-player game.", "Multiplayer Options", startTwoPlayerGame, multiplayerSelectedWhenNotInTrialMode, notInTrialMode, false, false);
            MenuEngine.addMenuItem("Start Game", "Three Players", "Start a three-player game.", "Multiplayer Options", startThreePlayerGame, multiplayerSelectedWhenNotInTrialMode, notInTrialMode, false, false);
            MenuEngine.addMenuItem("Start Game", "Four Players", "Start a four-player game.", "Multiplayer Options", startFourPlayerGame, multiplayerSelectedWhenNotInTrialMode, notInTrialMode, false, false);
            MenuEngine.addMenuItem("Start Game", "Return to Main Menu", "Return to the main menu.", "Main Menu", null, null, null, false, false);

            MenuEngine.addMenu("Single Player Options", 0, 0, "Return to Main Menu", "");
            // canStartGame refuses hard difficulties and random order while in trial mode.
            // triedToStartGameWhenInvalid explains why.
            MenuEngine.addMenuItem("Single Player Options", "Start Game", "Start the game with the current settings.", "", startGame, triedToStartGameWhenInvalid, canStartGame, false, false);
            // The option strings begin with a digit, which singlePlayerDifficultyChanged parses.
            // getDefaultSinglePlayerDifficulty must return text that exactly matches one of them.
            MenuEngine.addSelectableMenuItem("Single Player Options", "Difficulty", "Set the difficulty of the game.", new string[]{"1 - Easy", "2 - Tricky", "3 - Devious", "4 - Rock Hard"},
                singlePlayerDifficultyChanged, getDefaultSinglePlayerDifficulty, new string[]{"Play the game in the easiest mode.", "Play the game in tricky mode.", "Play the game in devious mode.",
                    "Play the game in the hardest mode. For experts only!"});
            MenuEngine.addSelectableMenuItem("Single Player Options", "Minigame Order", "Set the order of the minigames.", new string[]{"Alphabetical", "Random"},
                singlePlayerGameOrderChanged, getDefaultSinglePlayerGameOrder, new string[]{"Play the minigames in alphabetical order.", "Play the minigames in a random order."});
            // Leaving this menu saves only if checkGameSettingsSave sees more changes than there
            // are selectable items.
            MenuEngine.addMenuItem("Single Player Options", "Return to Main Menu", "Return to the main menu.", "Main Menu", checkGameSettingsSave, null, null, false, false);

            MenuEngine.addMenu("Multiplayer Options", 0, 0, "Return to Main Menu", "");
            // Multiplayer goes through the player-selection overlay rather than starting directly.
            MenuEngine.addMenuItem("Multiplayer Options", "Start Game", "Start the game with the current settings.", "", selectPlayers, null, null, false, false);
            MenuEngine.addSelectableMenuItem("Multiplayer Options", "Difficulty", "Set the difficulty of the game.", new string[]{"1 - Easy", "2 - Tricky", "3 - Devious", "4 - Rock Hard"},
                multiplayerDifficultyChanged, getDefaultMultiplayerDifficulty, new string[]{"Play the game in the easiest mode.", "Play the game in tricky mode.", "Play the game in devious mode.",
                    "Play the game in the hardest mode. For experts only!"});
            // The three strings here must match those tested in multiplayerGameOrderChanged and
            // returned by getDefaultMultiplayerGameOrder.
            MenuEngine.addSelectableMenuItem("Multiplayer Options", "Minigame Order", "Set the order of the minigames.", new string[]{"Alphabetical", "Random But Same", "Random Different"},
                multiplayerGameOrderChanged, getDefaultMultiplayerGameOrder, new string[]{"Play the minigames in alphabetical order.", "Play the minigames in a random order that is the same for all players.", "Play the minigames in a random order that is not necessarily the same for all players."});
            MenuEngine.addMenuItem("Multiplayer Options", "Return to Main Menu", "Return to the main menu.", "Main Menu", checkGameSettingsSave, null, null, false, false);

            MenuEngine.addMenu("Options", 0, 0, "Return to Main Menu", "");
            // The percent strings are parsed back to integers by dropping the trailing "%", so
            // every entry must end in it.
            MenuEngine.addSelectableMenuItem("Options", "Music volume", "Set the volume of the game music.", new string[]{"0%", "10%", "20%", "30%", "40%", "50%", "60%", "70%", "80%", "90%", "100%"},
                musicVolumeChanged, getDefaultMusicVolume, null);
            MenuEngine.addSelectableMenuItem("Options", "Sound effect volume", "Set the volume of the sound effects.", new string[]{"0%", "10%", "20%", "30%", "40%", "50%", "60%", "70%", "80%", "90%", "100%"},
                soundEffectVolumeChanged, getDefaultSoundEffectVolume, null);
            MenuEngine.addSelectableMenuItem("Options", "Show Minigame Instructions", "Whether to show instructions before each minigame.", new string[]{"Yes", "No"},
                instructionsOnOrOffChanged, getDefaultInstructionsOnOrOff, null);
            // Options has three selectable items, so checkOptionsSave uses a threshold of 3.
            MenuEngine.addMenuItem("Options", "Return to Main Menu", "Return to the main menu.", "Main Menu", checkOptionsSave, null, null, false, false);

            //load the main storage
            Game1.loadProgress = 0.6868f;
            // loadMainStorage and saveMainStorage are passed as callbacks, so mainStorage is
            // filled whenever the component loads main.dat.
            storage = new Storage(game, null);
            storageFileIndex = storage.addFilename("main.dat", uniqueCode, typeof(MainStorage), loadMainStorage, saveMainStorage, 1, true);
            Game1.addComponent(game, storage);

            //get an intro order
            Game1.loadProgress = 0.6883f;
            // Marks the minigame indices already placed, so the intro order never repeats a game.
            bool[] minigameChosen = new bool[26];
            for (int i = 0; i < 26; i++)
                minigameChosen[i] = false;
            // i advances only when the pick is unused, so the loop retries until all 26 slots are
            // filled. The first four picks come from a four-entry table, so those slots end up as
            // a shuffle of exactly those four games.
            for (int i = 0; i < 26; )
            {
                int randomChoice;
                if (i < firstPhaseIntroMinigames)
                    randomChoice = firstPhaseIntroPossibleMinigames[UsefulStuff.random.Next(firstPhaseIntroPossibleMinigames.Length)];
                else
                    randomChoice = UsefulStuff.random.Next(26);
                if (!minigameChosen[randomChoice])
                {
                    minigameChosen[randomChoice] = true;
                    introMinigamesOrder[i] = randomChoice;
                    i++;
                }
            }
        }

        /// <summary>
        /// Only the first applicable section runs each frame: storage wait, then the overlays
        /// (how-to-play, scores, selection), then intro skip, press start, menu zoom, back to press
        /// start, and finally the main-menu tasks. Each earlier section calls base.Update and
        /// returns, so later sections are skipped.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            //if in demo update demo and attract mode stuff
            if (Game1.gameState == Game1.GameState.TitleScreen && !Message.isActive())
            {
                //if still waiting for a save game to load, don't update anything else
                if (pressStartZoom == -2000 && storage.storageDeviceState != Storage.StorageDeviceState.Idle)
                {
                    // While parked at -2000 the timeline does not advance until the Storage
                    // component reports Idle, so the intro and music wait for the save device.
                    base.Update(gameTime);
                    return;
                }
                //start playing the title music when the intro starts
                if (pressStartZoom == -1999)
                    Audio.playSong(titleSong, true);

                //look for music changes every 2 seconds
                if (Game1.globalAnimationLoopCounter % timeBetweenActiveMinigames == 0)
                {
                    //music could have changed becuase invite accepted or disconnect - so play the title song if necessary
                    if (!gameHasControlOfMediaPlayer && MediaPlayer.GameHasControl)
                        Audio.playSong(titleSong, true);
                    // Sampled every 120 frames, so a loss and regain of the media player within
                    // one interval goes unnoticed.
                    gameHasControlOfMediaPlayer = MediaPlayer.GameHasControl;
                }

                //if there is no player signed in, make sure synchronized containers are set to disabled - otherwise, start them syncing
                if ((!OnlineScores.isActive()) && Input.playerControllers[0] != -1)
                    OnlineScores.enableSync();

                // Runs before any early return below, so the intro and scrolling minigames keep
                // animating under the overlays.
                updateMinigames();

                //play a sound when each letter finishes opening on the title screen
                for (int i = 0; i < logoLetters.Length; i++)
                    if (pressStartZoom == i * 10 - 191)
                        Audio.playSoundEffect(GameControl.bounceSound, 1, (float)i / (float)logoLetters.Length);

                //play a select sound when the game becomes active (after pressing start)
                if (pressStartZoom == -15 && !playedPressStartSound)
                {
                    // Reaching -15 without a skip counts as the press-start moment. Setting the
                    // flag also disables the skip branch for the last 15 intro frames.
                    playedPressStartSound = true;
                    Audio.playSoundEffect(menuSelectSound);
                }

                //deal with the screen drawn when the how to play menu option is selected and no controllers are in the game
                if (howToPlayCounter > 0)
                {
                    // Advances every frame except at a page's frame 30, where the page holds until
                    // a button is pressed.
                    if (howToPlayCounter % galnonorSoftwareLogoLength0 != 30)
                        howToPlayCounter++;
                    // There are two pages of 60 frames, so the overlay closes once the counter
                    // reaches 120.
                    if (howToPlayCounter >= howToPlayInstructions.Length * galnonorSoftwareLogoLength0)
                    {
                        //if reached the end of the how to play instructions go back to the menu
                        MenuEngine.resetMenu(false);
                        howToPlayCounter = 0;
                    }
                    else if (howToPlayCounter % galnonorSoftwareLogoLength0 > 5 && howToPlayCounter % galnonorSoftwareLogoLength0 <= 30)
                    {
                        // Buttons are only read once the page has faded in past frame 5 and before
                        // it starts fading out.
                        if (Input.stateA(true) || Input.stateStart(true) || Input.stateB(true) || Input.stateBack(true))
                        {
                            // Mirrors the position within the page about its midpoint, so the
                            // fade-out starts from the current alpha. Example: counter 30 on page
                            // 0 becomes 0 + 61 - 30 = 31. Counter 10, still fading in, becomes 51.
                            // On page 1, 90 becomes 91.
                            howToPlayCounter = (howToPlayCounter / galnonorSoftwareLogoLength0) * galnonorSoftwareLogoLength0 + 61 -
                                howToPlayCounter % galnonorSoftwareLogoLength0;
                            Audio.playSoundEffect(menuSelectSound);
                        }
                    }

                    base.Update(gameTime);
                    return;
                }
                //deal with the screen drawn when the online/local scores menu option is selected and no controllers are in the game
                else if (viewOnlineAndLocalScoresCounter > 0)
                {
                    // Scores screen timeline: fade in over 1 to 30, hold at 30, then fade out from
                    // 31 to 60. The value 60 comes from galnonorSoftwareLogoLength0.
                    if (viewOnlineAndLocalScoresCounter != 30)
                        viewOnlineAndLocalScoresCounter++;
                    // One 60-frame pass only: reaching 60 closes the overlay.
                    if (viewOnlineAndLocalScoresCounter >= galnonorSoftwareLogoLength0)
                    {
                        //if reached the end of the viewing time go back to the menu
                        MenuEngine.resetMenu(false);
                        viewOnlineAndLocalScoresCounter = 0;
                    }
                    else if (viewOnlineAndLocalScoresCounter > 5 && viewOnlineAndLocalScoresCounter <= 30)
                    {
                        //switch between viewing local and global high scores
                        if (Input.stateA(true))
                        {
                            Audio.playSoundEffect(menuSelectSound);
                            // Switching between local and global boards changes the page count, so
                            // the page is rebuilt.
                            onlineScoresGlobal = !onlineScoresGlobal;
                            resetOnlineScoresPage();
                        }
                        //return to the menu
                        else if (Input.stateB(true) || Input.stateBack(true))
                        {
                            Audio.playSoundEffect(menuSelectSound);
                            // Same mirroring as on the how-to-play screen. For example, 30 becomes
                            // 31 and 20 becomes 41, so the fade-out begins at the same opacity.
                            viewOnlineAndLocalScoresCounter = 61 - viewOnlineAndLocalScoresCounter;
                        }
                        //cycle through difficulties to view
                        else if (Input.stateLeftShoulder(true))
                        {
                            Audio.playSoundEffect(menuSelectSound);
                            // Adding 3 modulo 4 steps back one difficulty and wraps, so 0 goes to
                            // 3.
                            onlineScoresScoreboardIndex = (onlineScoresScoreboardIndex + 3) % 4;
                            resetOnlineScoresPage();
                        }
                        else if (Input.stateRightShoulder(true))
                        {
                            Audio.playSoundEffect(menuSelectSound);
                            onlineScoresScoreboardIndex = (onlineScoresScoreboardIndex + 1) % 4;
                            resetOnlineScoresPage();
                        }
                        //cycle through pages
                        else if (Input.stateLeftTrigger(true))
                        {
                            int oldOnlineScoresPage = onlineScoresPage;
                            // Adding the page count before subtracting keeps the modulus
                            // non-negative, so page 0 wraps to the last page. With one page the
                            // value does not change and no sound plays.
                            onlineScoresPage = (onlineScoresPage + onlineScoresTotalPages - 1) % onlineScoresTotalPages;
                            if (oldOnlineScoresPage != onlineScoresPage)
                                Audio.playSoundEffect(menuSelectSound);
                        }
                        else if (Input.stateRightTrigger(true))
                        {
                            int oldOnlineScoresPage = onlineScoresPage;
                            onlineScoresPage = (onlineScoresPage + 1) % onlineScoresTotalPages;
                            if (oldOnlineScoresPage != onlineScoresPage)
                                Audio.playSoundEffect(menuSelectSound);
                        }
                    }

                    base.Update(gameTime);
                    return;
                }
                //deal with the player selection screen
                else if (selectPlayersCounter > 0)
                {
                    //allow other players to join
                    if (selectPlayersCounter % 30 != 0)
                        selectPlayersCounter++;
                    // New players can join only up to frame 30, before the ready prompt.
                    if (selectPlayersCounter <= 30 && Input.detectControllerJoiningGame())
                    {
                        Input.setPresence(GamerPresenceMode.AtMenu);
                        Audio.playSoundEffect(menuSelectSound);
                    }

                    //deal with player pressing b to back out of the player selection screen - or b or back combo to cancel the start or back out
                    if (Input.stateB(true) || Input.stateBack(true))
                    {
                        backFromPlayerSelection = true;
                        if (selectPlayersCounter > 5 && selectPlayersCounter <= 30)
                        {
                            // Mirrors about 30.5, for example 30 to 31 or 10 to 51. The counter
                            // then runs on to 60, where the back flag returns to the menu.
                            selectPlayersCounter = 61 - selectPlayersCounter;
                            Audio.playSoundEffect(menuSelectSound);
                        }
                        else if (selectPlayersCounter > 35 && selectPlayersCounter <= 60)
                        {
                            // Mirrors about 60.5, for example 60 to 61, so the exit runs from 61
                            // to 90.
                            selectPlayersCounter = 121 - selectPlayersCounter;
                            Audio.playSoundEffect(menuSelectSound);
                        }
                    }
                    // 60 and 90 are the ends of the two exit runs. Without the back flag, 60 is
                    // the hold point of the ready prompt and 90 starts the game.
                    if (selectPlayersCounter == 60 || selectPlayersCounter == 90)
                        if (backFromPlayerSelection)
                        {
                            selectPlayersCounter = 0;
                            MenuEngine.resetMenu(false);
                            base.Update(gameTime);
                            return;
                        }

                    //deal with player pressing start button again to cancel the start
                    if (selectPlayersCounter > 35 && selectPlayersCounter <= 60)
                    {
                        if (Input.stateA(true) || Input.stateStart(true))
                        {
                            // A or Start during the ready prompt mirrors the counter into the 61
                            // to 90 run. Reaching 90 without the back flag then calls startGame.
                            selectPlayersCounter = 121 - selectPlayersCounter;
                            Audio.playSoundEffect(menuSelectSound);
                            base.Update(gameTime);
                            return;
                        }
                    }

                    //deal with player pressing start
                    if (selectPlayersCounter == 30)
                    {
                        //need all players that have joined to press start to start game
                        if (Input.playerControllers[selectedPlayers - 1] != -1)
                        {
                            // Controllers fill slots in order, so a controller in slot
                            // selectedPlayers - 1 means every required player has joined. For
                            // three players, slot 2 must be filled.
                            selectPlayersCounter = 31;
                            Audio.playSoundEffect(menuSelectSound);
                        }
                    }
                    else if (selectPlayersCounter == 90)
                    {
                        // Cleared first, so the overlay is gone when startGame begins the
                        // fade-out.
                        selectPlayersCounter = 0;
                        startGame();
                    }

                    base.Update(gameTime);
                    return;
                }
                //deal with player not pressing start yet - show player selection screen if they do
                else if ((!playedPressStartSound) && pressStartZoom < 0)
                {
                    // Start or A skips the rest of the intro straight to the press-start screen.
                    if (Input.stateStart(true) || Input.stateA(true))
                    {
                        Audio.playSoundEffect(menuSelectSound);
                        pressStartZoom = 0;
                        for (int i = 0; i < 26; i++)
                        {
                            // Every intro minigame is stopped, so the skip leaves no half-finished
                            // cards on screen.
                            GameControl.miniGames[i, 0].deactivate();
                            GameControl.miniGames[i, 0].deactivateDrawing();
                        }
                        playedPressStartSound = true;
                        base.Update(gameTime);
                        return;
                    }
                }

                //deal with start button being pressed
                if (pressStartZoom == 0)
                {
                    // The press-start screen stays at 0 until some controller joins. That
                    // controller becomes player one for the menus.
                    if (Input.detectControllerJoiningGame())
                    {
                        Audio.playSoundEffect(menuSelectSound);
                        pressStartZoom = 1;
                        Input.setPresence(GamerPresenceMode.AtMenu);
                    }
                    base.Update(gameTime);
                    return;
                }
                else if (pressStartZoom < 30)
                {
                    // Negative values also reach this branch, so this single increment drives the
                    // whole intro from -2000 up to 0, as well as the zoom from 1 to 30.
                    pressStartZoom++;
                    if (pressStartZoom == 30)
                        MenuEngine.resetMenu(false);
                    base.Update(gameTime);
                    return;
                }
                //deal with B being pressed on the main menu to go back to the press start screen
                else if (fadeOut == 0 && Input.stateB(true) && MenuEngine.getCurrentMenu() == "Main Menu")
                {
                    // Guarded by fadeOut == 0 so B cannot interrupt a game that is already
                    // starting.
                    Audio.playSoundEffect(menuSelectSound);
                    OnlineScores.disableSync();
                    Input.clearControllersInGame(false);
                    // From 30 this gives -30. The previous branch then counts back up to 0,
                    // replaying the press-start zoom in reverse.
                    pressStartZoom = -pressStartZoom;
                    MenuEngine.leaveMenu(null);
                    base.Update(gameTime);
                    return;
                }

                else
                {
                    //allow Y to purchase game in trial mode
                    if (Guide.IsTrialMode && MenuEngine.getCurrentMenu() == "Main Menu" && pressStartZoom > 0)
                    {
                        // Checks all four controllers, so any of them can open the purchase flow
                        // with Y.
                        for (int playerIndex = 0; playerIndex < 4; playerIndex++)
                            if (Input.stateYController(true, playerIndex))
                                Input.purchaseGameController(playerIndex, "Purchase Game", "You cannot purchase the game with the profile you are using because you are not signed into XBox Live.");
                    }

                    //allow X and Y to activate high score diagnostic mode and show opponent stats if the gamertag is the developer's
                    if (Input.playerControllers[0] != -1 && Input.getGamerTagPlayerIndex(0) == "Test Gamer" && MenuEngine.getCurrentMenu() == "Options" && Network.playerAllowedOnline(0))
                    {
                        // Only on the Options menu, with player one signed in online and a
                        // gamertag equal to the fixed string above.
                        if (Input.stateY(true))
                            OnlineScores.diagnostics = !OnlineScores.diagnostics;
                        else if (Input.stateX(true) && !Message.isActive())
                            OnlineScores.showOnlineScoreStats();
                    }

                    //deal with the game fading out when about to start
                    if (fadeOut > 0)
                    {
                        // Fades the media player over fadeOut frames 0 to 45, ahead of the game
                        // start at 60.
                        UsefulStuff.fadeMediaPlayer(0, 45, fadeOut);
                        fadeOut++;
                        // The stored difficulty index (0 to 3) and order index are cast straight
                        // to GameControl's enums. Which fields are used depends on whether one
                        // player was selected.
                        if (fadeOut == 60)
                            GameControl.startGame(selectedPlayers, (MiniGame.GameType)(selectedPlayers == 1 ? mainStorage.singlePlayerDifficulty : mainStorage.multiplayerDifficulty),
                                (GameControl.GameOrder)(selectedPlayers == 1 ? mainStorage.singlePlayerGameOrder : mainStorage.multiplayerGameOrder));
                    }

                    base.Update(gameTime);
                }
            }
            else
                base.Update(gameTime);
        }

        /// <summary>
        /// Draws only in the 2D pass of the title state. Layers go back to front: minigame cards,
        /// the block-built logo, the letter logo, the prompt, then whichever overlay is active.
        /// Overlays use the same priority order as in Update.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            if (Game1.gameState == Game1.GameState.TitleScreen && Game1.drawPass == Game1.DrawPasses._2DPass)
            {
                drawMinigames();
                // The block logo sweeps in between 300 and 550 frames after the last intro slot
                // ends.
                drawGalnonorSoftwareLogo(UsefulStuff.transition(introEndFrames[25] + 300, introEndFrames[25] + 550, pressStartZoom, true, true));
                drawLogo();

                //draw the PRESS START string
                if (Math.Abs(pressStartZoom) != 30)
                {
                    // Uses the absolute value so the prompt fades identically on the way into the
                    // menu (1 to 30) and on the way back (-30 to 0). At exactly ±30 it is skipped.
                    float transition = UsefulStuff.transition(30, 0, Math.Abs(pressStartZoom), false, false);
                    Text.drawText("{start} PRESS START...", 2, 1000640, 1000515, Color.White * transition, Color.Black * transition,
                        2f - transition + UsefulStuff.wave(180, 0.1f), 1, SpriteEffects.None);
                }

                //buy game text in trial mode
                if (Guide.IsTrialMode && MenuEngine.getCurrentMenu() == "Main Menu" && pressStartZoom > 0)
                {
                    // The purchase prompts follow the menu's own scroll-in, so they appear with
                    // the main menu.
                    float transition = MenuEngine.menuScrollIn(20);
                    for (int i = 0; i < 2; i += 1)
                    {
                        // Two prompts are drawn, at x = 150 and x = 932.
                        int purchaseX = 150 + 782 * i;
                        Game1.spriteBatch.Draw(Input.buttonYImage, new Vector2(purchaseX, 488) , null, Color.White * transition, 0, Vector2.Zero, 0.5f, SpriteEffects.None, 0);
                        Text.drawText("Purchase", 0, purchaseX + 48, 488, Input.buttonYColour * transition, Color.Black * transition);
                    }
                }

                //show how to play text if that option was selected and no controllers in game
                if (howToPlayCounter > 0)
                {
                    // Integer division picks the page: counters 1 to 59 give page 0 and 60 to 119
                    // give page 1.
                    int howToPlayInstruction = howToPlayCounter / galnonorSoftwareLogoLength0;
                    if (howToPlayCounter < 30)
                        UsefulStuff.fadeScreen(0, 30, howToPlayCounter, true, 0.75f);
                    else
                        UsefulStuff.fadeScreen(howToPlayInstructions.Length * galnonorSoftwareLogoLength0 - 30, howToPlayInstructions.Length * galnonorSoftwareLogoLength0, howToPlayCounter, false, 0.75f);
                    // The text alpha rises and falls within the current 60-frame page, and the
                    // background dim fades only at the start and end of the whole overlay.
                    float alphaTransition = UsefulStuff.doubleTransition(howToPlayInstruction * galnonorSoftwareLogoLength0, howToPlayInstruction * galnonorSoftwareLogoLength0 + galnonorSoftwareLogoLength0, howToPlayCounter, false);
                    Color endColour = Color.Black * alphaTransition;
                    // Each text line advances the cursor 30 pixels and each paragraph gap 20
                    // pixels, starting at y = 62.
                    int counter = 62;
                    for (int i = 0; i < howToPlayInstructionsSplit[howToPlayInstruction].Count; i++)
                    {
                        if (howToPlayInstructionsSplit[howToPlayInstruction][i] != "")
                        {
                            Text.drawText(howToPlayInstructionsSplit[howToPlayInstruction][i], 0, 128, counter, howToPlayInstructionsColoursSplit[howToPlayInstruction][i] * alphaTransition, endColour);
                            counter += 30;
                        }
                        else
                            counter += 20;
                    }

                    //draw Press A and Guide buttons which become centre aligned when their alphas increase to 1
                    alphaTransition = UsefulStuff.doubleTransition(howToPlayInstruction * galnonorSoftwareLogoLength0 + 20, howToPlayInstruction * galnonorSoftwareLogoLength0 + 40, howToPlayCounter, false);
                    // As alpha rises to 1, both icons move from (1152, 648) up and left and grow
                    // to full size. The source cell is column (playerControllers[0] + 1) × 80, so
                    // a value of -1 selects the first 80-pixel cell.
                    Game1.spriteBatch.Draw(Input.buttonGuideImage, new Vector2(1152 - alphaTransition * 120, 648 - alphaTransition * 40), new Rectangle((Input.playerControllers[0] + 1) * 80, 0, 80, 80), Color.White * alphaTransition, 0, new Vector2(40), alphaTransition, SpriteEffects.None, 0);
                    Game1.spriteBatch.Draw(Input.buttonAImage, new Vector2(1152 - alphaTransition * 40, 648 - alphaTransition * 40), null, Color.White * alphaTransition, 0, new Vector2(40), alphaTransition, SpriteEffects.None, 0);
                }
                //show local/global scoreboards if that option was selected and no controllers in game
                else if (viewOnlineAndLocalScoresCounter > 0)
                {
                    // The background dims over frames 0 to 30 and clears over frames 30 to 60.
                    if (viewOnlineAndLocalScoresCounter < 30)
                        UsefulStuff.fadeScreen(0, 30, viewOnlineAndLocalScoresCounter, true, 0.75f);
                    else
                        UsefulStuff.fadeScreen(30, 60, viewOnlineAndLocalScoresCounter, false, 0.75f);
                    float alphaTransition = UsefulStuff.doubleTransition(0, 60, viewOnlineAndLocalScoresCounter, false);
                    Color textColour = Color.White * alphaTransition;
                    Color shadowColour = Color.Black * alphaTransition;
                    Color renderTargetColour = Color.CornflowerBlue * alphaTransition;
                    Color blankRectColour = Color.Gray * alphaTransition;
                    Color registerColour = new Color(128, 255, 128) * alphaTransition;
                    Color noRegisterColour = new Color(255, 128, 128) * alphaTransition;
                    int counter = 59;
                    Text.drawText("Online/Local Best Times", 1, 1000640, counter, renderTargetColour, shadowColour, 0.8f, 0.8f);
                    counter += 37;
                    // These status lines reflect player one's sign-in state only.
                    if (Input.playerSignedIn(0))
                        Text.drawText("Register Local Scores: On", 0, 1000640, counter, registerColour, shadowColour, 0.8f, 0.8f);
                    else
                        Text.drawText("Register Local Scores: Off - Sign in to register local scores", 0, 1000640, counter, noRegisterColour, shadowColour, 0.8f, 0.8f);
                    counter += 20;
                    if (Input.playerSignedInToLive(0))
                        Text.drawText("Register Online Scores: On", 0, 1000640, counter, registerColour, shadowColour, 0.8f, 0.8f);
                    else
                        Text.drawText("Register Online Scores: Off - Sign in to a live account", 0, 1000640, counter, noRegisterColour, shadowColour, 0.8f, 0.8f);
                    counter += 20;
                    if (Guide.IsTrialMode)
                        Text.drawText("Share Online Scores: Off - Scores are not shared in trial mode", 0, 1000640, counter, noRegisterColour, shadowColour, 0.8f, 0.8f);
                    else if (!Network.playerAllowedOnline(0))
                        Text.drawText("Share Online Scores: Off - Sign in to an account with online access", 0, 1000640, counter, noRegisterColour, shadowColour, 0.8f, 0.8f);
                    else
                        Text.drawText("Share Online Scores: On", 0, 1000640, counter, registerColour, shadowColour, 0.8f, 0.8f);
                    counter += 27;
                    Text.drawText(difficulties[onlineScoresScoreboardIndex], 0, 1000385, counter, textColour, shadowColour, 0.8f, 1);
                    // Picks the string for the current page out of the current total, for example
                    // [2, 4] reads "3 of 5".
                    Text.drawText(onlineScoresPageHeaders[onlineScoresPage, onlineScoresTotalPages - 1], 0, 1000896, counter, textColour, shadowColour, 0.8f, 1);
                    counter += 28;
                    Text.drawText(onlineScoresGlobal ? "{g0}{a} Global Scores" : "{g0}{a} Local Scores", 0, 1000385, counter, textColour, shadowColour, 0.8f, 1);
                    Text.drawText("{b} Back to Main Menu", 0, 1000896, counter, textColour, shadowColour, 0.8f, 1);
                    counter += 29;
                    // Twenty-one alternating 20-pixel stripes: one behind the column headings and
                    // one for each of the 20 rows.
                    for (int i = 0; i < 21; i++)
                        Game1.spriteBatch.Draw(Game1.whiteScreen, new Vector2(0, counter + i * 20 + 7), new Rectangle(0, 0, 1280, 20), i % 2 == 0 ? textColour * 0.2f : shadowColour * 0.2f);
                    Text.drawText("#", 0, 1000213, counter, renderTargetColour, shadowColour, 0.8f, 0.8f);
                    Text.drawText("Gamertag", 0, 252, counter, renderTargetColour, shadowColour, 0.8f, 0.8f);
                    Text.drawText("Time", 0, 1000819, counter, renderTargetColour, shadowColour, 0.8f, 0.8f);
                    Text.drawText("Date", 0, 1001001, counter, renderTargetColour, shadowColour, 0.8f, 0.8f);
                    counter += 20;
                    // Shows rows page×20 to page×20+19. Ranks come from the numbers array.
                    for (int i = onlineScoresPage * 20; i < (onlineScoresPage + 1) * 20; i++)
                    {
                        //drawing global high scores
                        if (onlineScoresGlobal)
                        {
                            // Global slots holding int.MaxValue have no entry. They are drawn grey
                            // with "No time posted".
                            Text.drawText(numbers[i + 1], 0, 1000213, counter, OnlineScores.onlineScoresStructure.highScoreScores[onlineScoresScoreboardIndex, i] == int.MaxValue ? blankRectColour : textColour, shadowColour, 0.8f, 0.8f);
                            if (OnlineScores.onlineScoresStructure.highScoreScores[onlineScoresScoreboardIndex, i] == int.MaxValue)
                                Text.drawText("No time posted", 0, 252, counter, blankRectColour, shadowColour, 0.8f, 0.8f);
                            else
                            {
                                Text.drawText(OnlineScores.onlineScoresStructure.highScoreNames[onlineScoresScoreboardIndex, i], 0, 252, counter, textColour, shadowColour, 0.8f, 0.8f);
                                // getTotalTime writes into GameControl.timeStringBuilder, which
                                // the next line draws.
                                GameControl.getTotalTime(OnlineScores.onlineScoresStructure.highScoreScores[onlineScoresScoreboardIndex, i]);
                                Text.drawText(GameControl.timeStringBuilder, 0, 1000819, counter, textColour, shadowColour, 0.8f);
                                Text.drawText(OnlineScores.highScoreDatesAsStrings[onlineScoresScoreboardIndex, i], 0, 1001001, counter, textColour, shadowColour, 0.8f, 0.8f);
                            }
                        }
                        //drawing local high scores
                        else if (i < OnlineScores.onlineScoresStructure.localHighScoreScores[onlineScoresScoreboardIndex].Count)
                        {
                            Text.drawText(numbers[i + 1], 0, 1000213, counter, textColour, shadowColour, 0.8f, 0.8f);
                            Text.drawText(OnlineScores.onlineScoresStructure.localHighScoreNames[onlineScoresScoreboardIndex][i], 0, 252, counter, textColour, shadowColour, 0.8f, 0.8f);
                            GameControl.getTotalTime(OnlineScores.onlineScoresStructure.localHighScoreScores[onlineScoresScoreboardIndex][i]);
                            Text.drawText(GameControl.timeStringBuilder, 0, 1000819, counter, textColour, shadowColour, 0.8f);
                            Text.drawText(OnlineScores.localHighScoreDatesAsStrings[onlineScoresScoreboardIndex][i], 0, 1001001, counter, textColour, shadowColour, 0.8f, 0.8f);
                        }
                        else
                        {
                            if (i == 0)
                                Text.drawText("No times have been posted for this difficulty yet", 0, 1000640, counter, blankRectColour, shadowColour, 0.8f, 0.8f);
                            break;
                        }
                        counter += 20;
                    }
                }
                //deal with the selecting of players (clicking start on title screen)
                else if (selectPlayersCounter > 0)
                {
                    //animate the screen transition
                    int horizontalOffset;
                    // Going back, the rows slide out over each 30-frame segment. Otherwise one
                    // transition across frames 0 to 90 slides them in and out again.
                    if (backFromPlayerSelection)
                        horizontalOffset = (int)UsefulStuff.transition(0, 30, selectPlayersCounter % 30, false, false, 1280);
                    else
                        horizontalOffset = 1280 - (int)UsefulStuff.doubleTransition(0, 90, selectPlayersCounter, false, 1920, 0, 1280);

                    // Counts the filled controller slots in order from slot 1, with a minimum of
                    // 1. Only rows below this count show player details.
                    int maxPlayersSignedIn = Input.playerControllers[1] == -1 ? 1 : Input.playerControllers[2] == -1 ? 2 : Input.playerControllers[3] == -1 ? 3 : 4;
                    for (int i = 0; i < selectedPlayers; i++)
                    {
                        //draw player number
                        int usedHorizontalOffset = horizontalOffset * (i % 2 == 0 ? 1 : -1) + 128;
                        // Rows are 60 pixels apart from y = 350. The horizontal sign alternates,
                        // so neighbouring rows slide from opposite sides.
                        int verticalOffset = i * 60 + 350;
                        Text.drawText(playerNumberStrings[i], 1, usedHorizontalOffset, verticalOffset, (i < maxPlayersSignedIn ? Color.LimeGreen : Color.Tomato), Color.Black);
                        usedHorizontalOffset += 235;

                        //draw gamerpics and names of players that have joined the selection and a guide button corresponding to their number
                        if (i < maxPlayersSignedIn)
                        {
                            Text.drawText(guideButtonStrings[i], 1, usedHorizontalOffset, verticalOffset);
                            usedHorizontalOffset += 80;
                            Game1.spriteBatch.Draw(Input.getGamerPicturePlayerIndex(i), new Vector2(usedHorizontalOffset, verticalOffset + 6), null, Color.White, 0, Vector2.Zero, 0.8f, SpriteEffects.None, 0);
                            usedHorizontalOffset += 67;
                            // Picks an 80×50 cell of the split-screen image. Two players use rows
                            // at 0 and 50. Three or four players use 100, 150, 200 and 250 for
                            // players one to four.
                            Game1.spriteBatch.Draw(splitScreensImage, new Vector2(usedHorizontalOffset, verticalOffset + 8), new Rectangle(0, selectedPlayers == 2 ? 50 * i : i == 2 ? 200 : i == 1 ? 150 : i == 0 ? 100 : 250, 80, 50), Color.White);
                            usedHorizontalOffset += 91;
                            Text.drawText(Input.getGamerTagPlayerIndex(i), 1, usedHorizontalOffset, verticalOffset, Color.White, Color.Black);

                        }
                        //draw press start strings if the player hasn't signed in yet
                        else
                            Text.drawText("{start} Press Start", 1, usedHorizontalOffset, verticalOffset, Color.White, Color.Black);
                    }

                    //draw back and start strings
                    Text.drawText("{g0}{b} Back to Main Menu", 1, horizontalOffset * (selectedPlayers % 2 == 0 ? 1 : -1) + 1000640, 720 - (int)UsefulStuff.doubleTransition(15, 45, selectPlayersCounter, true, 128));
                    // The second prompt animates over frames 45 to 75. It is hidden during a
                    // back-out that has not yet passed 60.
                    if (!backFromPlayerSelection || selectPlayersCounter > 60)
                        Text.drawText("{g0}{a} Start Game {b} Back to Main Menu", 1, horizontalOffset * (selectedPlayers % 2 == 0 ? 1 : -1) + 1000640, 720 - (int)UsefulStuff.doubleTransition(45, 75, selectPlayersCounter, true, 128));
                }
            }
            base.Draw(gameTime);
        }

        /// <summary>
        /// The three points in the timeline to which returnToTitleScreen can rewind.
        /// </summary>
        public enum ShowTitleScreenFrom
        {
            Intro, PressStart, MainMenu
        }

        /// <summary>
        /// Returns to the title screen.
        /// </summary>
        /// <param name="restartMusic">True if the title song should be reset and played from its start.</param>
        public static void returnToTitleScreen(ShowTitleScreenFrom showTitleScreenFrom, bool restartMusic)
        {
            // Intro resets the storage component and parks the timeline at -2000, so Update waits
            // for storage before replaying the intro.
            if (showTitleScreenFrom == ShowTitleScreenFrom.Intro)
            {
                storage.resetStorage();
                Input.clearControllersInGame(false);
                pressStartZoom = -2000;
            }
            else if (showTitleScreenFrom == ShowTitleScreenFrom.PressStart)
            {
                Input.clearControllersInGame(false);
                // PressStart waits at 0 for a controller, with no intro.
                pressStartZoom = 0;
            }
            else
            {
                Input.clearControllersInGame(true);
                MenuEngine.resetMenu(false);
                // MainMenu keeps player one's controller and jumps straight to the finished menu
                // zoom.
                pressStartZoom = 30;
            }
            Audio.resetVolumes();
            // The Intro case is excluded because Update starts the title song itself at -1999.
            if (restartMusic && showTitleScreenFrom != ShowTitleScreenFrom.Intro)
                Audio.playSong(titleSong, true);
            gameHasControlOfMediaPlayer = true;
            if (showTitleScreenFrom != ShowTitleScreenFrom.Intro)
                SpriteBatchEffects.startScreenEffect(SpriteBatchEffects.ScreenEffectType.Pixelate, 90);
            fadeOut = 0;
            minigameScrollFrame = 0;
            // Cards start their scrolling counts from zero again, and each minigame shows its
            // instructions afresh.
            for (int i = 0; i < 26; i++)
            {
                minigameScrollFrames[i] = 0;
                GameControl.miniGames[i, 0].resetInstructionsDisplay();
            }
            GameControl.resetMinigamesInDemoMode();
            Game1.gameState = Game1.GameState.TitleScreen;
            GameControl.paused = -1;
            howToPlayCounter = 0;
            viewOnlineAndLocalScoresCounter = 0;
            selectPlayersCounter = 0;
            GameControl.fadeOut = 0;
            Input.setPresence(GamerPresenceMode.AtMenu);

            // Forces a collection at this transition, outside gameplay.
            GC.Collect();
        }

        public static void exitGame()
        {
            game.Exit();
        }

        /// <summary>
        /// The Storage callback for main.dat. It replaces mainStorage and turns the stored 0 to 100
        /// volumes into 0 to 1 master levels, so 70 becomes 0.7.
        /// </summary>
        public static void loadMainStorage(object o)
        {
            mainStorage = (MainStorage)o;
            Audio.masterMediaPlayerVolume = mainStorage.musicVolume / 100f;
            Audio.masterSoundEffectVolume = mainStorage.soundEffectsVolume / 100f;
            Audio.resetVolumes();
        }

        /// <summary>
        /// The Storage callback for saving. The struct is returned boxed as object.
        /// </summary>
        public static object saveMainStorage()
        {
            return mainStorage;
        }
        
        private static void drawLogo()
        {
            // Letters appear only once the timeline passes -300. The letter intro ends at -41,
            // when the last letter settles.
            if (pressStartZoom > -300)
            {
                //deal with bringing the logo in as the game begins
                float alphaTransition = 1;
                // The logo fades out under either overlay with the same timing as its background
                // dim.
                if (howToPlayCounter > 0)
                {
                    //deal with any fading characteristics of animation when instructions fade in and out
                    if (howToPlayCounter < 30)
                        alphaTransition = UsefulStuff.transition(30, 0, howToPlayCounter, false, false);
                    else
                        alphaTransition = UsefulStuff.transition(howToPlayInstructions.Length * galnonorSoftwareLogoLength0 - 30, howToPlayInstructions.Length * galnonorSoftwareLogoLength0, howToPlayCounter, false, false);
                }
                else if (viewOnlineAndLocalScoresCounter > 0)
                    alphaTransition = 1 - UsefulStuff.doubleTransition(0, 60, viewOnlineAndLocalScoresCounter, false);
                if (alphaTransition > 0)
                {
                    for (int i = 0; i < logoLetterPositions.Length; i++)
                    {
                        // This becomes 0 when pressStartZoom reaches 10i - 190, so letters settle
                        // 10 frames apart. Letter 0 settles at -190 and letter 15 at -40. Update
                        // plays each bounce sound one frame before, at 10i - 191.
                        int reverseOffset = pressStartZoom - i * 10 + logoLetterPositions.Length * 10 + 30;
                        if (reverseOffset < 0)
                        {
                            // While reverseOffset is negative, the letter spirals in. Its offset
                            // is sin and cos of reverseOffset scaled by 2×reverseOffset, it turns
                            // through one full rotation over the last 50 frames, and it grows in
                            // between offsets -160 and -140.
                            Game1.spriteBatch.Draw(logoLetters[i], logoPosition + logoLetterPositions[i] +
                                new Vector2((float)(Math.Sin(reverseOffset / 12f) * reverseOffset * 2), (float)(Math.Cos(reverseOffset / 36f) * reverseOffset * 2)),
                                null, Color.White, UsefulStuff.transition(-50, 0, reverseOffset, true, true, MathHelper.TwoPi), logoLetterCentres[i],
                                (UsefulStuff.doubleTransition(-50, 0, reverseOffset, true, 0.25f) + 1) * UsefulStuff.transition(-160, -140, reverseOffset, true, true)
                                * UsefulStuff.wave(120, 0.075f, 0.9f), SpriteEffects.None, 0);
                        }
                        else
                        {
                            // Shifting the shared animation counter by i×8 for this one call puts
                            // each letter's wobble out of phase. It is restored straight after, so
                            // other users of the counter see no change.
                            Game1.globalAnimationLoopCounter += i * 8;
                            Game1.spriteBatch.Draw(logoLetters[i], logoPosition + logoLetterPositions[i], null, Color.White * alphaTransition, UsefulStuff.wave(150, 0.03f),
                                logoLetterCentres[i], UsefulStuff.wave(120, 0.075f, 0.9f), SpriteEffects.None, 0);
                            Game1.globalAnimationLoopCounter -= i * 8;
                        }
                    }
                }
            }
        }

        private static void drawGalnonorSoftwareLogo(float amount)
        {
            // amount 0 places column 0 at x = 1280. amount 1 moves everything 3600 pixels left, to
            // start at -2320. Each column sits 12 pixels further right than the previous one.
            float offsetX = (1 - amount) * 3600 - 2320;
            for (int y = 0; y < galnonorSoftwareLogoLength1; y++)
            {
                float offset1 = y * 12 + offsetX;
                // Columns outside -20 to 1300 are skipped entirely, including their effect change.
                if (offset1 > -20 && offset1 < 1300)
                {
                    // The glow strength, alpha and block spacing depend on the column's x
                    // position. Blocks spread from 12 up to 24 pixels apart near the screen edges.
                    SpriteBatchEffects.setNonParticleEffect(SpriteBatchEffects.SpriteBatchEffectType.Glow, UsefulStuff.doubleTransition(0, 1280, (int)offset1, true, 0.25f));
                    float alpha = UsefulStuff.doubleTransition(0, 1280, (int)offset1, false);
                    float scale = (1 - UsefulStuff.doubleTransition(0, 1280, (int)offset1, true)) * 12 + 12;
                    float offsetY = UsefulStuff.transition(0, galnonorSoftwareLogoLength1, y, false, false, -130) + galnonorSoftwareLogoYOffset;
                    for (int x = 0; x < galnonorSoftwareLogoLength0; x++)
                    {
                        // Pure-black cells are not drawn, so they show what is behind.
                        if (galnonorSoftwareLogo[x, y] != Color.Black)
                        {
                            float offset2 = x * scale + offsetY;
                            if (offset2 > -20 && offset2 < 740)
                                Game1.spriteBatch.Draw(MiniGame.blocksImage, new Vector2(offset1, x * scale + offsetY), MiniGame.noBorderBlockRectangle, galnonorSoftwareLogo[x, y] * alpha * galnonorSoftwareLogoAlphaTransition[x, y], 0, MiniGame.noBorderImageCentre, 0.1875f, SpriteEffects.None, 0);
                        }
                    }
                    // The effect is restored after every column, so each column keeps its own glow
                    // setting.
                    SpriteBatchEffects.restoreNormalEffect();
                }
            }
        }
        
        /// <summary>
        /// Three phases, chosen from pressStartZoom. Before the last slot ends, each slot's game
        /// flies across the screen. From then until 450 frames later, every game enlarges and
        /// shrinks into its grid cell. Above -300, cards scroll vertically forever. At exactly
        /// -300, every game is stopped.
        /// </summary>
        private static void updateMinigames()
        {
            for (int i = 0; i < 26; i++)
            {
                if (pressStartZoom < introEndFrames[25])
                {
                    // Activation and deactivation happen on exact frames, so the timeline must
                    // advance by exactly one per call.
                    if (pressStartZoom == introStartFrames[i])
                    {
                        GameControl.miniGames[introMinigamesOrder[i], 0].activate();
                        GameControl.miniGames[introMinigamesOrder[i], 0].activateDrawing();
                    }
                    if (pressStartZoom == introEndFrames[i])
                    {
                        GameControl.miniGames[introMinigamesOrder[i], 0].deactivate();
                        GameControl.miniGames[introMinigamesOrder[i], 0].deactivateDrawing();
                    }
                    // Within a slot's window the card grows then shrinks, and it travels 1280
                    // pixels across and 720 down. Even slots move in one horizontal direction and
                    // odd slots in the other.
                    if (pressStartZoom >= introStartFrames[i] && pressStartZoom < introEndFrames[i])
                        setScaleRectangle(UsefulStuff.doubleTransition(introStartFrames[i], introEndFrames[i], pressStartZoom, true),
                            introMinigamesOrder[i], (int)UsefulStuff.transition(introStartFrames[i], introEndFrames[i], pressStartZoom, true, true, 1280) * (i % 2 == 0 ? 1 : -1) + (i % 2 == 0 ? -640 : 640),
                            (int)UsefulStuff.transition(introStartFrames[i], introEndFrames[i], pressStartZoom, true, true, 720) - 360);
                }
                else if (pressStartZoom <= introEndFrames[25] + 300 + 150)
                {
                    // At the start of the gather phase all 26 games are switched on together.
                    if (pressStartZoom == introEndFrames[25])
                    {
                        GameControl.miniGames[i, 0].activate();
                        GameControl.miniGames[i, 0].activateDrawing();
                    }
                    else if (pressStartZoom == introEndFrames[25] + 300 + 150)
                    {
                        GameControl.miniGames[i, 0].deactivate();
                        GameControl.miniGames[i, 0].deactivateDrawing();
                        return;
                    }
                    // Each game's settle frame is staggered by its grid position. For x 202 and y
                    // 321 it is the phase start + 20 + 32 - 30 = +22. For x 1077 and y 555 it is
                    // +107 + 55 - 30 = +132.
                    int finishIntroFrame = introEndFrames[25] + (int)(minigameIntroX[introMinigamesOrder[i]] / 10f) + (int)(minigameIntroY[introMinigamesOrder[i]] / 10f) - 30;
                    float transitionAmount = UsefulStuff.doubleTransition(finishIntroFrame, finishIntroFrame + 300, pressStartZoom, true, 0.3f, 0, 0.1622f) * UsefulStuff.wave(110, Math.Abs(pressStartZoom) + finishIntroFrame, 0.075f);
                    // After the midpoint of its window, a game whose scale falls to 0 or below is
                    // stopped early.
                    if (pressStartZoom > finishIntroFrame + 150 && transitionAmount <= 0)
                    {
                        GameControl.miniGames[introMinigamesOrder[i], 0].deactivate();
                        GameControl.miniGames[introMinigamesOrder[i], 0].deactivateDrawing();
                        continue;
                    }
                    else
                        setScaleRectangle(transitionAmount, introMinigamesOrder[i],
                            minigameIntroX[introMinigamesOrder[i]] - 640, minigameIntroY[introMinigamesOrder[i]] - 360);
                }
                else if (pressStartZoom > -300)
                {
                    // The cycle is 26 × 40 = 1040 frames, so slot i starts every 1040 frames at
                    // offset i×40. Example: slot 3 starts at frames 120, 1160 and so on.
                    if (minigameScrollFrame % 1040 == i * 40)
                    {
                        GameControl.miniGames[introMinigamesOrder[i], 0].activate();
                        GameControl.miniGames[introMinigamesOrder[i], 0].activateDrawing();
                        minigameScrollFrames[introMinigamesOrder[i]] = 0;
                    }
                    else if ((minigameScrollFrame - timeMinigameStaysOnScreen) % 1040 == i * 40)
                    {
                        GameControl.miniGames[introMinigamesOrder[i], 0].deactivate();
                        GameControl.miniGames[introMinigamesOrder[i], 0].deactivateDrawing();
                    }
                    if (GameControl.miniGames[introMinigamesOrder[i], 0].drawingIsActive())
                    {
                        minigameScrollFrames[introMinigamesOrder[i]]++;
                        // Scale 0.5 gives a 450×240 card. Even slots sit 290 pixels left of centre
                        // and odd slots 290 right, with a wave. The card runs from 600 above to
                        // 600 below centre over its 240 frames.
                        setScaleRectangle(0.5f, introMinigamesOrder[i], (i % 2 == 0 ? -290 : 290) + (int)UsefulStuff.wave(140, 30f, 0), (int)UsefulStuff.transition(timeMinigameStaysOnScreen,
                            0, minigameScrollFrames[introMinigamesOrder[i]], false, false, 1200) - 600);
                    }
                }
            }
            if (pressStartZoom == -300)
            {
                for (int i = 0; i < 26; i++)
                {
                    GameControl.miniGames[i, 0].deactivate();
                    GameControl.miniGames[i, 0].deactivateDrawing();
                }
            }
            else if (pressStartZoom > -300)
                minigameScrollFrame++;
        }

        /// <summary>
        /// Chooses each drawn card's opacity to match the phase updateMinigames is in. Cards fade
        /// by distance from the centre during the fly-through, by their staggered window during the
        /// gather, and by height during scrolling.
        /// </summary>
        private static void drawMinigames()
        {
            for (int i = 0; i < 26; i++)
            {
                if (GameControl.miniGames[i, 0].drawingIsActive())
                {
                    float transition;
                    if (pressStartZoom < introEndFrames[25])
                        transition = 1 - UsefulStuff.transition(150, 720, (int)Vector2.Distance(screenCentre, GameControl.miniGames[i, 0].getPlayingAreaCentre()), false, false);
                    else if (pressStartZoom <= introEndFrames[25] + 300 + 150)
                    {
                        int finishIntroFrame = introEndFrames[25] + (int)(minigameIntroX[i] / 10f) + (int)(minigameIntroY[i] / 10f) - 30;
                        transition = UsefulStuff.doubleTransition(finishIntroFrame, finishIntroFrame + 300, pressStartZoom, false, 3, 0, 1);
                    }
                    else
                        transition = UsefulStuff.doubleTransition(-240, 960, (int)GameControl.miniGames[i, 0].getPlayingAreaCentre().Y, false, 1.2f, 0, 1);
                    if (transition > 0)
                    {
                        if (pressStartZoom < introEndFrames[25] || pressStartZoom > introEndFrames[25] + 300 + 150)
                            SpriteBatchEffects.setNonParticleEffect(SpriteBatchEffects.SpriteBatchEffectType.Dissolve, minigameScrollFrame > 0 ? 0.1f - transition * 0.1f : 0.075f - transition * 0.075f);
                        if (pressStartZoom < introEndFrames[25] || pressStartZoom > introEndFrames[25] + 300 + 150)
                            SpriteBatchEffects.restoreNormalEffect();
                        // Cards are dimmed to 60% once the scrolling phase has started.
                        GameControl.miniGames[i, 0].drawRenderTarget(0, minigameScrollFrame > 0 ? transition * 0.6f : transition);
                        if (pressStartZoom < introEndFrames[25])
                        {
                            float alphaTransition = UsefulStuff.doubleTransition(20, 700, (int)GameControl.miniGames[i, 0].getPlayingAreaCentre().Y, true, 0.5f);
                            // During the fly-through each game's name is drawn, offset from the
                            // centre by a fifth of the card's position. It grows and fades by
                            // height.
                            Text.drawText(GameControl.minigameNames[i], 2, 1000768 - (int)(GameControl.miniGames[i, 0].getPlayingAreaCentre().X / 5), 1000288 +
                                (int)(GameControl.miniGames[i, 0].getPlayingAreaCentre().Y / 5), Color.White * alphaTransition, Color.Black * alphaTransition, alphaTransition * 4, 1, SpriteEffects.None);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Centres a scaled 900×480 playing area at (640 + X, 360 + Y). Example: scale 0.5, X =
        /// -290, Y = 0 gives Rectangle(125, 240, 450, 240).
        /// </summary>
        private static void setScaleRectangle(float scale, int gameIndex, int X, int Y)
        {
            GameControl.miniGames[gameIndex, 0].setPlayingArea(new Rectangle(640 - (int)(scale * 450) + X, 360 - (int)(scale * 240) + Y, (int)(scale * 900), (int)(scale * 480)));
        }

        private static void howToPlay()
        {
            // Starting at 1 lets the Update and Draw checks for values above 0 take over from the
            // menu.
            howToPlayCounter = 1;
        }

        /// <summary>
        /// Used when the high scores screen is brought up to store the primary variables and read what is necessary from the online high scores structure.
        /// </summary>
        private static void viewOnlineAndLocalScores()
        {
            // Opens at difficulty 0 and shows the global board only if player one is signed in to
            // Live.
            viewOnlineAndLocalScoresCounter = 1;
            onlineScoresScoreboardIndex = 0;
            onlineScoresGlobal = Input.playerSignedInToLive(0);
            resetOnlineScoresPage();
        }

        /// <summary>
        /// Resets the page of the high scores screen and reads what is necessary from the online high scores structure.
        /// </summary>
        private static void resetOnlineScoresPage()
        {
            onlineScoresPage = 0;
            // The global board always has 25 pages. The local board has (count − 1) / 20 + 1
            // pages, capped at 25. For example, a count of 0 or 20 gives 1 page, 21 gives 2, and
            // C# truncation makes −1 / 20 equal to 0.
            onlineScoresTotalPages = onlineScoresGlobal ? 25 : Math.Min((OnlineScores.onlineScoresStructure.localHighScoreScores[onlineScoresScoreboardIndex].Count - 1) / 20 + 1, 25);
            // Refreshes the cached date strings that the score rows draw.
            OnlineScores.setDateStrings();
        }

        private static void startOnePlayerGame()
        {
            // Only the one-player path clears the controllers here. The multiplayer paths do it in
            // selectPlayers.
            Input.clearControllersInGame(true);
            // saveRequired is reset on entering the options menu, so checkGameSettingsSave counts
            // only changes made there.
            selectedPlayers = 1;
            saveRequired = 0;
        }

        private static void startTwoPlayerGame()
        {
            selectedPlayers = 2;
            saveRequired = 0;
        }

        private static void startThreePlayerGame()
        {
            selectedPlayers = 3;
            saveRequired = 0;
        }

        private static void startFourPlayerGame()
        {
            selectedPlayers = 4;
            saveRequired = 0;
        }

        private static void startGame()
        {
            // Saves changed settings first, then starts the 60-frame fade that Update turns into
            // GameControl.startGame.
            checkGameSettingsSave();
            fadeOut = 1;
            SpriteBatchEffects.startScreenEffect(SpriteBatchEffects.ScreenEffectType.Pixelate, 60, false);
        }

        private static void singlePlayerDifficultyChanged(string menuItem)
        {
            // Parses the leading digit and converts it to an index, so "3 - Devious" gives 2.
            mainStorage.singlePlayerDifficulty = Convert.ToInt16(menuItem.Substring(0, 1)) - 1;
            saveRequired++;
        }

        private static void multiplayerDifficultyChanged(string menuItem)
        {
            mainStorage.multiplayerDifficulty = Convert.ToInt16(menuItem.Substring(0, 1)) - 1;
            saveRequired++;
        }

        private static void checkGameSettingsSave()
        {
            // The threshold of 2 equals the number of selectable items on each game options menu.
            if (saveRequired > 2)
                storage.save(storageFileIndex);
        }

        /// <summary>
        /// Maps the stored index back to an exact option string. Values outside 0 to 2 show "4 -
        /// Rock Hard".
        /// </summary>
        private static string getDefaultSinglePlayerDifficulty()
        {
            if (mainStorage.singlePlayerDifficulty == 0)
                return "1 - Easy";
            else if (mainStorage.singlePlayerDifficulty == 1)
                return "2 - Tricky";
            else if (mainStorage.singlePlayerDifficulty == 2)
                return "3 - Devious";
            else
                return "4 - Rock Hard";
        }

        private static string getDefaultMultiplayerDifficulty()
        {
            if (mainStorage.multiplayerDifficulty == 0)
                return "1 - Easy";
            else if (mainStorage.multiplayerDifficulty == 1)
                return "2 - Tricky";
            else if (mainStorage.multiplayerDifficulty == 2)
                return "3 - Devious";
            else
                return "4 - Rock Hard";
        }

        private static void singlePlayerGameOrderChanged(string menuItem)
        {
            // Any text other than "Alphabetical" is stored as 1.
            mainStorage.singlePlayerGameOrder = menuItem == "Alphabetical" ? 0 : 1;
            saveRequired++;
        }

        private static void multiplayerGameOrderChanged(string menuItem)
        {
            // Anything that is neither "Alphabetical" nor "Random But Same" is stored as 2.
            mainStorage.multiplayerGameOrder = menuItem == "Alphabetical" ? 0 : menuItem == "Random But Same" ? 1 : 2;
            saveRequired++;
        }

        private static string getDefaultSinglePlayerGameOrder()
        {
            return mainStorage.singlePlayerGameOrder == 0 ? "Alphabetical" : "Random";
        }

        private static string getDefaultMultiplayerGameOrder()
        {
            return mainStorage.multiplayerGameOrder == 0 ? "Alphabetical" : mainStorage.multiplayerGameOrder == 1 ? "Random But Same" : "Random Different";
        }

        private static void goToOptionsMenu()
        {
            // Called when the Options item is chosen, so only changes made inside Options count
            // toward checkOptionsSave.
            saveRequired = 0;
        }

        private static void checkOptionsSave()
        {
            if (saveRequired > 3)
                storage.save(storageFileIndex);
        }

        private static void musicVolumeChanged(string menuItem)
        {
            // Drops the trailing "%" before parsing, so "70%" gives 70. The new level then applies
            // immediately through resetMediaPlayerVolume.
            mainStorage.musicVolume = Convert.ToInt32(menuItem.Substring(0, menuItem.Length - 1));
            Audio.masterMediaPlayerVolume = mainStorage.musicVolume / 100f;
            Audio.resetMediaPlayerVolume();
            saveRequired++;
        }

        private static string getDefaultMusicVolume()
        {
            // Builds the same "N%" form the option list uses. Only multiples of 10 match an entry.
            return mainStorage.musicVolume.ToString() + "%";
        }

        private static void soundEffectVolumeChanged(string menuItem)
        {
            mainStorage.soundEffectsVolume = Convert.ToInt32(menuItem.Substring(0, menuItem.Length - 1));
            Audio.masterSoundEffectVolume = mainStorage.soundEffectsVolume / 100f;
            Audio.resetSoundEffectVolume();
            saveRequired++;
        }

        private static string getDefaultSoundEffectVolume()
        {
            return mainStorage.soundEffectsVolume.ToString() + "%";
        }

        private static void selectPlayers()
        {
            Input.clearControllersInGame(true);
            // Clears the back flag so a new selection screen starts moving forward.
            selectPlayersCounter = 1;
            backFromPlayerSelection = false;
        }

        private static void instructionsOnOrOffChanged(string menuItem)
        {
            mainStorage.showInstructions = menuItem == "Yes";
            saveRequired++;
        }

        private static string getDefaultInstructionsOnOrOff()
        {
            return mainStorage.showInstructions ? "Yes" : "No";
        }

        private static bool notInTrialMode()
        {
            return !Guide.IsTrialMode;
        }

        private static void multiplayerSelectedWhenNotInTrialMode()
        {
            // Shows a player message whose second button calls purchaseFromController0.
            Message.setMessagePlayer("Trial Mode", "Only single-player games are available in trial mode.", "OK", "Purchase", 0, true, false, null, purchaseFromController0);
        }

        public static void purchaseFromController0()
        {
            Input.purchaseGamePlayer(0, "Purchase Game", "You cannot purchase the game with the profile you are using because you are not signed into XBox Live.");
        }

        private static bool canStartGame()
        {
            // Outside trial mode anything is allowed. In trial mode only difficulty indices 0 and
            // 1 with alphabetical order (0) pass.
            return (!Guide.IsTrialMode) || (mainStorage.singlePlayerDifficulty < 2 && mainStorage.singlePlayerGameOrder == 0);
        }

        private static void triedToStartGameWhenInvalid()
        {
            Message.setMessagePlayer("Trial Mode", "In trial mode, games must be played in alphabetical order and only easy and tricky difficulties are available.", "OK", "Purchase", 0, true, false, null, purchaseFromController0);
        }

        private static void triedToViewOnlineScoresInTrialMode()
        {
            Message.setMessagePlayer("Trial Mode", "Online scores are not available in trial mode.", "OK", "Purchase", 0, true, false, null, purchaseFromController0);
        }
    }
}
