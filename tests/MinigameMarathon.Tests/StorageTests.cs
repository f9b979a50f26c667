/*
 * Checks that main.dat and the online scores survive a save and a load through the game's Storage,
 * by writing, damaging and rereading the file in the save folder and by calling the load step
 * directly. A reload runs resetStorage on the game thread and waits until every storage operation
 * is idle. When a load fails, the game prints a load-error box to the console and reads the chosen
 * button number from standard input. answering therefore swaps Console.Out and Console.In around
 * the steps and gives them a reader of everything printed so far.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using MinigameMarathon;
using Xunit;

namespace MinigameMarathon.Tests
{
    [Collection("Game")]
    public class StorageTests
    {
        private readonly GameHost host;
        /// <summary>
        /// Location of main.dat inside the game's storage container under the host's save folder.
        /// </summary>
        private static readonly string mainFile = System.IO.Path.Combine(GameHost.SaveFolder, Game1.storageContainerName, "main.dat");

        public StorageTests(GameHost host)
        {
            this.host = host;
            host.ToMainMenu();
        }

        /// <summary>Starts the game's own device selection and load, as at start, and waits for it.</summary>
        private void reload()
        {
            host.Run(() => TitleScreen.storage.resetStorage());
            Assert.True(host.Until(() => Storage.allStorageIdle()));
        }

        [Fact]
        public void OptionsAreSavedToMainDatAndLoadedBack()
        {
            // Four right-shoulder presses on Music volume must reach 90. Returning to the main
            // menu saves, and this test expects the volume as an Int32 at offset 20 of main.dat.
            host.Choose("Options");
            host.MoveTo("Music volume");
            for (int i = 0; i < 4; i++)
                host.Hold("rightshoulder");
            Assert.Equal(90, TitleScreen.mainStorage.musicVolume);
            host.Choose("Return to Main Menu");
            Assert.True(host.Until(() => File.Exists(mainFile) && Storage.allStorageIdle()));
            Assert.Equal(90, BitConverter.ToInt32(File.ReadAllBytes(mainFile), 20));

            // The volume in memory is changed to 10 so the reload must bring 90 back from the
            // file. The media player volume then follows at 0.9, compared to three decimal places.
            host.Run(() => TitleScreen.mainStorage.musicVolume = 10);
            reload();
            Assert.Equal(90, TitleScreen.mainStorage.musicVolume);
            Assert.Equal(0.9f, Audio.masterMediaPlayerVolume, 3);
        }

        [Fact]
        public void SettingsAndScoresComeBackEqualThroughTheSaveAndLoadPaths()
        {
            DateTime date = new DateTime(2026, 12, 13, 10, 30, 0);
            host.Run(() =>
            {
                TitleScreen.mainStorage.extraString2 = "Marathon";
                // A 64-bit value near the top of its range checks that all eight bytes round-trip.
                TitleScreen.mainStorage.extraInt642 = long.MaxValue - 7;
                TitleScreen.mainStorage.extraBool4 = true;
                TitleScreen.mainStorage.totalGamesFailed = 12;
                OnlineScores.onlineScoresStructure.highScoreScores[1, 2] = 4321;
                OnlineScores.onlineScoresStructure.highScoreNames[1, 2] = "Player 2";
                OnlineScores.onlineScoresStructure.highScoreDates[1, 2] = date;
                OnlineScores.onlineScoresStructure.localHighScoreScores[3].Add(1234);
                OnlineScores.onlineScoresStructure.localHighScoreNames[3].Add("Player 1");
                OnlineScores.onlineScoresStructure.localHighScoreDates[3].Add(date);
                TitleScreen.storage.save();
            });
            Assert.True(host.Until(() => Storage.allStorageIdle()));
            // Keeps the values from before the reload so they can be compared with what the load
            // brings back.
            TitleScreen.MainStorage saved = TitleScreen.mainStorage;

            host.Run(() =>
            {
                // Defaults replace both structures, so every value compared afterwards must have
                // come from the files.
                TitleScreen.mainStorage = new TitleScreen.MainStorage(true);
                OnlineScores.onlineScoresStructure = new OnlineScores.OnlineScoresStructure(true);
            });
            reload();

            Assert.Equal(saved, TitleScreen.mainStorage);
            OnlineScores.OnlineScoresStructure scores = OnlineScores.onlineScoresStructure;
            Assert.Equal(4321, scores.highScoreScores[1, 2]);
            // Slots left untouched must come back at their defaults: int.MaxValue for scores, an
            // empty name and an empty local list.
            Assert.Equal(int.MaxValue, scores.highScoreScores[0, 0]);
            Assert.Equal("Player 2", scores.highScoreNames[1, 2]);
            Assert.Equal("", scores.highScoreNames[1, 3]);
            Assert.Equal(date, scores.highScoreDates[1, 2]);
            Assert.Equal(new List<int> { 1234 }, scores.localHighScoreScores[3]);
            Assert.Equal(new List<string> { "Player 1" }, scores.localHighScoreNames[3]);
            Assert.Equal(new List<DateTime> { date }, scores.localHighScoreDates[3]);
            Assert.Empty(scores.localHighScoreScores[0]);
        }

        /// <summary>Hands the bytes to the game's load step for main.dat; true when it takes them.</summary>
        private bool loads(byte[] bytes)
        {
            return host.Run(() =>
            {
                // Puts the bytes straight into Storage's private buffer and runs the parse step
                // for main.dat's file index. An exception thrown inside the parse reaches here
                // wrapped in TargetInvocationException by reflection, and that counts as refused.
                typeof(Storage).GetField("dataAsByteArray", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(TitleScreen.storage, bytes);
                try
                {
                    typeof(Storage).GetMethod("putByteArrayIntoDataStructure", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(TitleScreen.storage, new object[] { TitleScreen.storageFileIndex });
                    return true;
                }
                catch (TargetInvocationException)
                {
                    return false;
                }
            });
        }

        [Fact]
        public void DamagedFilesAreRefusedAndLeadToTheLoadErrorBox()
        {
            host.Run(() => TitleScreen.storage.save(TitleScreen.storageFileIndex));
            Assert.True(host.Until(() => File.Exists(mainFile) && Storage.allStorageIdle()));
            byte[] good = File.ReadAllBytes(mainFile);
            Assert.True(loads(good));

            // Four damaged copies: the first byte flipped, the last byte flipped, one byte short,
            // and one extra zero byte.
            byte[] wrongCode = (byte[])good.Clone();
            wrongCode[0] ^= 1;
            byte[] wrongBottomCode = (byte[])good.Clone();
            wrongBottomCode[good.Length - 1] ^= 1;
            byte[] longer = new byte[good.Length + 1];
            good.CopyTo(longer, 0);
            // The 555 is set first so each refused load can be seen to leave the values in memory
            // untouched.
            host.Run(() => TitleScreen.mainStorage.totalPuzzlesFailed = 555);
            Assert.False(loads(wrongCode));
            Assert.False(loads(wrongBottomCode));
            Assert.False(loads(good[..^1]));
            Assert.False(loads(longer));
            Assert.Equal(555, TitleScreen.mainStorage.totalPuzzlesFailed);

            // At start a damaged main.dat gives defaults and the load-error box; where no answer
            // can come, the stand-in box answers its focused button, Reselect Storage Device,
            // which loads again.
            File.WriteAllBytes(mainFile, good[..^3]);
            answering("", printed =>
            {
                host.Run(() => TitleScreen.storage.resetStorage());
                Assert.True(host.Until(() => printed().Contains("[Failed to Load Game Data]")));
                // The failed load leaves defaults, so the failed total reads 0.
                Assert.Equal(0, TitleScreen.mainStorage.totalPuzzlesFailed);
                // The good file is written back before the box's reselect loads again, so that
                // second load succeeds.
                File.WriteAllBytes(mainFile, good);
                Assert.True(host.Until(() => Storage.allStorageIdle()));
            });
            // This test expects the failed total of the good file as an Int32 at offset 33.
            Assert.Equal(BitConverter.ToInt32(good, 33), TitleScreen.mainStorage.totalPuzzlesFailed);
        }

        /// <summary>
        /// Runs the steps while the player's answers wait on standard input; the steps are handed
        /// what the game has printed so far.
        /// </summary>
        private static void answering(string answers, Action<Func<string>> steps)
        {
            // The real streams are kept so finally can put them back even when a step throws.
            // Output goes through a synchronized writer, and the reader handed to the steps takes
            // the lock on that writer so a read does not overlap a write through it.
            TextWriter console = Console.Out;
            TextReader keyboard = Console.In;
            StringWriter printed = new StringWriter();
            TextWriter shared = TextWriter.Synchronized(printed);
            Console.SetOut(shared);
            Console.SetIn(new StringReader(answers));
            try
            {
                steps(() => { lock (shared) return printed.ToString(); });
            }
            finally
            {
                Console.SetOut(console);
                Console.SetIn(keyboard);
            }
        }

        private static int count(string text, string part)
        {
            // Splitting gives one more piece than there are matches, so "aXbXc" split on "X" gives
            // 3 pieces and a count of 2.
            return text.Split(part).Length - 1;
        }

        [Fact]
        public void TheLoadErrorBoxTakesThePlayersAnswer()
        {
            host.Run(() => TitleScreen.storage.save(TitleScreen.storageFileIndex));
            Assert.True(host.Until(() => File.Exists(mainFile) && Storage.allStorageIdle()));
            // The first 60 bytes of a good main.dat serve as the damaged file.
            byte[] good = File.ReadAllBytes(mainFile), damaged = good[..60];

            // A line that names no button asks again; Reselect Storage Device loads the damaged
            // file again, so the box comes a second time, and Delete Corrupted Files deletes it.
            File.WriteAllBytes(mainFile, damaged);
            // "x" names no button, so the prompt comes again; "1" reselects and loads the same
            // damaged file, so a second box appears; "3" deletes the file. That makes three
            // prompts: two on the first box and one on the second.
            answering("x\n1\n3\n", printed =>
            {
                host.Run(() => TitleScreen.storage.resetStorage());
                Assert.True(host.Until(() => !File.Exists(mainFile) && Storage.allStorageIdle()));
                Assert.Equal(2, count(printed(), "[Failed to Load Game Data]"));
                Assert.Equal(3, count(printed(), "Answer with a button's number (1 to 3)"));
                Assert.Contains("  3. Delete Corrupted Files", printed());
            });

            // Disable Saving: the game goes on, and a save writes nothing.
            File.WriteAllBytes(mainFile, damaged);
            try
            {
                // The answer 2 picks Disable Saving on the box.
                answering("2\n", printed =>
                {
                    host.Run(() => TitleScreen.storage.resetStorage());
                    Assert.True(host.Until(() => Storage.disableSaving && Storage.allStorageIdle()));
                });
                host.Run(() =>
                {
                    // A save made after a value has changed must leave the damaged bytes as they
                    // were after 60 frames.
                    TitleScreen.mainStorage.totalPuzzlesFailed = 555;
                    TitleScreen.storage.save(TitleScreen.storageFileIndex);
                });
                host.Frames(60);
                Assert.Equal(damaged, File.ReadAllBytes(mainFile));
            }
            finally
            {
                // Turns saving back on and writes the good file back even when an assertion fails,
                // so later tests load and save normally.
                Storage.disableSaving = false;
                File.WriteAllBytes(mainFile, good);
            }
            // Reloading the good file must bring back its failed total from offset 33.
            reload();
            Assert.Equal(BitConverter.ToInt32(good, 33), TitleScreen.mainStorage.totalPuzzlesFailed);
        }
    }
}
