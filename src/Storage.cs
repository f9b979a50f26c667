/*
 * A DrawableGameComponent that persists registered game data in a storage container, with device
 * selection, loading and saving run as a state machine in the shared storageDeviceState field.
 * Callers register files with addFilename, then call resetStorage; Update shows the device
 * selector, and its callback opens the container for a load. Two background threads poll the
 * state: one reads every registered file when it becomes Loading, the other writes one or all
 * files when it becomes Saving. Any failure moves the state to an error value, which Update turns
 * into a message box whose answer retries, disables saving or deletes bad files. Draw shows a disk
 * icon whenever the state is not Idle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using System.Reflection;
using System.Threading;

namespace MinigameMarathon
{
    public partial class Storage : DrawableGameComponent
    {
        /// <summary>
        /// Titles and messages for the three message boxes that Update opens when the state reaches
        /// SelectStorageDeviceError, LoadError or SaveError.
        /// </summary>
        private const string selectStorageDeviceErrorTitle = "Failed to Select a Storage Device";
        private const string selectStorageDeviceErrorMessage = "There was a problem selecting the storage device to save the game data.";
        private const string loadErrorTitle = "Failed to Load Game Data";
        private const string loadErrorMessage = "There was a problem loading the game data. This could occur if you removed the storage device after selecting it, or the data has somehow become corrupted.";
        private const string saveErrorTitle = "Failed to Save Game Data";
        private const string saveErrorMessage = "There was a problem saving the game data. This could occur if you signed out or removed a storage device.";
        /// <summary>
        /// Screen position for the disk icon. It is shared by all instances, and Draw uses it
        /// whenever an instance is busy.
        /// </summary>
        public static readonly Vector2 diskIconPosition = new Vector2(1088f, 584f);

        /// <summary>
        /// Idle is the only state in which save starts at once and the save queue is drained.
        /// Loading and Saving are set by container callbacks and read by the worker threads.
        /// </summary>
        public enum StorageDeviceState { SelectStorageDevice, SelectingStorageDevice, SelectStorageDeviceError, OpeningStorageDeviceForLoad, Loading, LoadError, OpeningStorageDeviceForSave, Saving, SaveError, ErrorMessageShown, Idle };
        /// <summary>
        /// Written by the main thread, the async callbacks and both worker threads. The worker
        /// threads act only on Loading and Saving, and each sets Idle or an error state when it
        /// finishes.
        /// </summary>
        public StorageDeviceState storageDeviceState = StorageDeviceState.Idle;

        /// <summary>
        /// The button order matters: the response handlers treat index 1 as "Disable Saving", and
        /// for loads index 2 as "Delete Corrupted Files". Any other answer retries.
        /// </summary>
        private static readonly string[] selectStorageDeviceErrorOptions = { "Reselect Storage Device", "Disable Saving" };
        private static readonly string[] loadErrorOptions = { "Reselect Storage Device", "Disable Saving", "Delete Corrupted Files" };
        private static readonly string[] saveErrorOptions = { "Retry Save", "Disable Saving" };

        /// <summary>
        /// Kept so the save thread can check game.IsActive before it writes.
        /// </summary>
        private Game game;
        /// <summary>
        /// Set by showSelector from the selector result. It stays null until a device is chosen, so
        /// a save started earlier throws inside the try and ends in SaveError.
        /// </summary>
        private StorageDevice storageDevice = null;
        /// <summary>
        /// When null, the selector and the first two message boxes use the overloads that take no
        /// player index.
        /// </summary>
        private PlayerIndex? playerIndex;

        public static Texture2D diskImage;
        /// <summary>
        /// Scratch buffer shared by load and save. The load thread reads a file into it, and
        /// putDataStructureInByteArray fills it before the save thread writes it out.
        /// </summary>
        private byte[] dataAsByteArray;

        /// <summary>
        /// These parallel lists are indexed by the file index that addFilename returns, so entry i
        /// in each list describes the same file.
        /// </summary>
        private List<string> filenames = new List<string>();
        private List<int> uniqueCodes = new List<int>();
        private List<Type> dataTypes = new List<Type>();
        /// <summary>
        /// Public fields of each registered type, read in this array's order when serializing. The
        /// byte layout follows that order.
        /// </summary>
        private List<FieldInfo[]> structureFields = new List<FieldInfo[]>();
        /// <summary>
        /// Each load callback receives the deserialized or default object, and each save callback
        /// returns the object to serialize.
        /// </summary>
        private List<LoadFunctionDelegate> loadFunctions = new List<LoadFunctionDelegate>();
        private List<SaveFunctionDelegate> saveFunctions = new List<SaveFunctionDelegate>();
        /// <summary>
        /// Number of bytes used to store each string's length for that file, in little-endian base
        /// 256. With 2 bytes, lengths up to 65535 fit.
        /// </summary>
        private List<int> bytesForStringLengths = new List<int>();
        private List<bool> encryptFiles = new List<bool>();

        public delegate void LoadFunctionDelegate(object o);
        public delegate object SaveFunctionDelegate();

        /// <summary>
        /// Key table for the XOR step in putDataStructureInByteArray. Byte i of a file uses entry
        /// (uniqueCode + i) % 1000, so files with different codes start at different points in the
        /// table.
        /// </summary>
        private static readonly byte[] encryptionAlgorithm = new byte[1000];
       
        /// <summary>
        /// File indexes requested while the component was busy, with -1 meaning all files. Update
        /// starts the oldest one each time the state returns to Idle.
        /// </summary>
        private List<int> saveQueue = new List<int>();

        /// <summary>
        /// Static, so choosing "Disable Saving" in any instance stops every instance. Update, save,
        /// resetStorage and Draw all stop working while it is set.
        /// </summary>
        public static bool disableSaving = false;
        /// <summary>
        /// Lets several instances share one disk icon. Update clears the flag each frame and the
        /// first Draw that runs sets it.
        /// </summary>
        private static bool diskIconDrawnThisFrame = false;

        /// <summary>
        /// Filenames whose load threw an exception. The "Delete Corrupted Files" answer deletes
        /// these files from the still-open load container.
        /// </summary>
        private List<string> filesThatFailedToLoad = new List<string>();

        /// <summary>
        /// The component starts disabled and hidden, so nothing happens until resetStorage. The
        /// worker threads start at once, though, and poll until Game1.terminateThreads is set.
        /// </summary>
        public Storage(Game game, PlayerIndex? playerIndex)
            : base(game)
        {
            this.game = game;
            this.playerIndex = playerIndex;

            Enabled = false;
            Visible = false;
            // Draw order for the disk icon relative to other drawable components.
            DrawOrder = 104;

            loadThread = new Thread(new ThreadStart(loadOnSeparateThread));
            loadThread.Start();
            saveThread = new Thread(new ThreadStart(saveOnSeparateThread));
            saveThread.Start();

            // Registers the instance in the static list that allStorageIdle scans.
            storageInstances.Add(this);
        }

        /// <summary>
        /// Must run before Draw shows the icon, because diskImage starts out null.
        /// </summary>
        public static void loadStorageDiskIcon()
        {
            diskImage = Program.game.Content.Load<Texture2D>("images\\fixed\\disk");
        }

        /// <summary>
        /// Call this before resetStorage, because the load thread loops over filenames once for
        /// each load. The returned index is the value to pass to save(int). The type also needs a
        /// constructor that takes one bool, because missing or unreadable files are replaced with
        /// an instance built with true.
        /// </summary>
        public int addFilename(string filename, int uniqueCode, Type dataType, LoadFunctionDelegate loadFunction, SaveFunctionDelegate saveFunction, int bytesForStringLength, bool encryptFile)
        {
            filenames.Add(filename);
            uniqueCodes.Add(uniqueCode);
            dataTypes.Add(dataType);
            // The field array is captured once, when the file is registered, so both serialization
            // and loading use this snapshot.
            structureFields.Add(dataType.GetFields());
            bytesForStringLengths.Add(bytesForStringLength);
            encryptFiles.Add(encryptFile);
            loadFunctions.Add(loadFunction);
            saveFunctions.Add(saveFunction);

            // Indexes are assigned in registration order starting at 0. For example, the third
            // file registered gets index 2.
            return filenames.Count - 1;
        }

        /// <summary>
        /// Starts or restarts the cycle of selecting a device and loading. The next Update that is
        /// not suppressed shows the selector.
        /// </summary>
        public void resetStorage()
        {
            if (!disableSaving)
            {
                Enabled = true;
                Visible = true;

                storageDeviceState = StorageDeviceState.SelectStorageDevice;
            }
        }

        /// <summary>
        /// Saves every registered file. The -1 index is widened to the full range by
        /// saveOnSeparateThread.
        /// </summary>
        public void save()
        {
            save(-1);
        }

        /// <summary>
        /// A save starts only from Idle. Otherwise the index is queued, so a save asked for during
        /// a load or another save runs after it.
        /// </summary>
        public void save(int fileIndex)
        {
            if (disableSaving) return;

            if (storageDeviceState == StorageDeviceState.Idle)
            {
                // Remembered so that the "Retry Save" answer can repeat the same request.
                lastFileIndexAttemptedToSave = fileIndex;

                storageDeviceState = StorageDeviceState.OpeningStorageDeviceForSave;
                try
                {
                    // The file index travels as AsyncState. saveOnSeparateThread reads it back
                    // from saveIAsyncResult to decide which files to write.
                    storageDevice.BeginOpenContainer("Minigame Marathon", new AsyncCallback(performSave), fileIndex);
                }
                catch
                {
                    storageDeviceState = StorageDeviceState.SaveError;
                }
            }
            else
            {
                // Duplicate indexes are not merged. Two saves requested during a load write the
                // same file twice, one after the other.
                saveQueue.Add(fileIndex);
            }
        }

        /// <summary>
        /// Runs when the container has opened. It hands the result to the save thread through
        /// saveIAsyncResult, then sets Saving, which that thread is polling for.
        /// </summary>
        private void performSave(IAsyncResult result)
        {
            saveIAsyncResult = result;
            storageDeviceState = StorageDeviceState.Saving;
        }
        /// <summary>
        /// Runs when the container has opened for loading. The load thread waits for Loading and
        /// then completes the open with loadIAsyncResult.
        /// </summary>
        private void performLoad(IAsyncResult result)
        {
            loadIAsyncResult = result;

            storageDeviceState = StorageDeviceState.Loading;
        }

        /// <summary>
        /// Drives the states that need the main thread: it shows the selector and the message
        /// boxes, and it drains the save queue. Loading and saving themselves happen on the worker
        /// threads.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            // Reset here so that Draw later in this frame lets one instance draw the shared icon.
            diskIconDrawnThisFrame = false;

            // Nothing advances while the Guide is showing, saving is disabled or content is
            // loading. This also stops the component from opening a second Guide window over an
            // existing one.
            if (Microsoft.Xna.Framework.GamerServices.Guide.IsVisible || disableSaving || Game1.gameState == Game1.GameState.LoadingContent)
            {
                base.Update(gameTime);
                return;
            }
            
            if (storageDeviceState == StorageDeviceState.SelectStorageDevice)
            {
                // The state moves to a waiting value before the call, so later frames do not open
                // the selector again. showSelector moves it forward.
                storageDeviceState = StorageDeviceState.SelectingStorageDevice;

                try
                {
                    if (playerIndex == null)
                    {
                        StorageDevice.BeginShowSelector(new AsyncCallback(showSelector), null);
                    }
                    else
                    {
                        StorageDevice.BeginShowSelector(playerIndex.Value, new AsyncCallback(showSelector), null);
                    }
                }
                catch
                {
                    // If the selector cannot be shown, for example because another Guide call is
                    // pending, the state goes back so that the next Update tries again.
                    storageDeviceState = StorageDeviceState.SelectStorageDevice;
                }
            }
            else if (storageDeviceState == StorageDeviceState.SelectStorageDeviceError)
            {
                // Setting ErrorMessageShown before showing the box keeps later frames from opening
                // it twice. The response callback returns the state to Idle.
                storageDeviceState = StorageDeviceState.ErrorMessageShown;

                try
                {
                    if (playerIndex == null)
                    {
                        Microsoft.Xna.Framework.GamerServices.Guide.BeginShowMessageBox(selectStorageDeviceErrorTitle,
                            selectStorageDeviceErrorMessage, selectStorageDeviceErrorOptions,
                            0, MessageBoxIcon.Alert, new AsyncCallback(storageDeviceErrorResponse), null);
                    }
                    else
                    {
                        Microsoft.Xna.Framework.GamerServices.Guide.BeginShowMessageBox(playerIndex.Value, selectStorageDeviceErrorTitle,
                            selectStorageDeviceErrorMessage, selectStorageDeviceErrorOptions,
                            0, MessageBoxIcon.Alert, new AsyncCallback(storageDeviceErrorResponse), null);
                    }
                }
                catch
                {
                    // If the message box cannot be opened, the error state is restored so that the
                    // next Update tries again.
                    storageDeviceState = StorageDeviceState.SelectStorageDeviceError;
                }
            }
            else if (storageDeviceState == StorageDeviceState.LoadError)
            {
                storageDeviceState = StorageDeviceState.ErrorMessageShown;

                try
                {
                    if (playerIndex == null)
                    {
                        Microsoft.Xna.Framework.GamerServices.Guide.BeginShowMessageBox(loadErrorTitle,
                            loadErrorMessage, loadErrorOptions,
                            0, MessageBoxIcon.Alert, new AsyncCallback(loadErrorResponse), null);
                    }
                    else
                    {
                        Microsoft.Xna.Framework.GamerServices.Guide.BeginShowMessageBox(playerIndex.Value, loadErrorTitle,
                            loadErrorMessage, loadErrorOptions,
                            0, MessageBoxIcon.Alert, new AsyncCallback(loadErrorResponse), null);
                    }
                }
                catch
                {
                    storageDeviceState = StorageDeviceState.LoadError;
                }
            }
            else if (storageDeviceState == StorageDeviceState.SaveError)
            {
                storageDeviceState = StorageDeviceState.ErrorMessageShown;

                try
                {
                    // The save error box has no overload with a player index, unlike the other two
                    // boxes.
                    Microsoft.Xna.Framework.GamerServices.Guide.BeginShowMessageBox(saveErrorTitle,
                        saveErrorMessage, saveErrorOptions,
                        0, MessageBoxIcon.Alert, new AsyncCallback(saveErrorResponse), null);

                }
                catch
                {
                    storageDeviceState = StorageDeviceState.SaveError;
                }
            }
            else if (storageDeviceState == StorageDeviceState.Idle && saveQueue.Count > 0)
            {
                // Only the oldest queued request is started each frame. save sees Idle and begins
                // the open, so the state leaves Idle and the rest of the queue waits.
                int fileIndex = saveQueue[0];
                save(fileIndex);

                saveQueue.RemoveAt(0);
            }

            base.Update(gameTime);
        }

        /// <summary>
        /// Handles the select-device error box. Answer 1 disables saving everywhere. Answer 0, or a
        /// dismissed box that returns null, runs the device selection again.
        /// </summary>
        private void storageDeviceErrorResponse(IAsyncResult result)
        {
            Nullable<int> response = Microsoft.Xna.Framework.GamerServices.Guide.EndShowMessageBox(result);
            storageDeviceState = StorageDeviceState.Idle;

            if (response == 1)
            {
                disableSaving = true;
            }
            else
            {
                resetStorage();
            }
        }
        /// <summary>
        /// Handles the load error box. Answer 1 disables saving and answer 2 deletes the files that
        /// failed. Any other answer, including null, selects a device and loads again.
        /// </summary>
        private void loadErrorResponse(IAsyncResult result)
        {
            Nullable<int> response = Microsoft.Xna.Framework.GamerServices.Guide.EndShowMessageBox(result);
            storageDeviceState = StorageDeviceState.Idle;

            if (response == 1)
            {
                disableSaving = true;
            }
            else if (response == 2)
            {
                // Each delete has its own try, so one file that cannot be deleted does not stop
                // the others.
                for (int i = 0; i < filesThatFailedToLoad.Count; i++)
                {
                    try
                    {
                        loadStorageContainer.DeleteFile(filesThatFailedToLoad[i]);
                    }
                    catch
                    {
                    }
                }
            }
            else
            {
                resetStorage();
            }

            // The load thread leaves the container open after a failed load so that the deletes
            // above can use it. It is released here whatever the answer.
            if (loadStorageContainer != null)
            {
                loadStorageContainer.Dispose();
                loadStorageContainer = null;
            }
        }
        /// <summary>
        /// Handles the save error box. Answer 1 disables saving, and anything else, including null,
        /// repeats the last save request with the same index.
        /// </summary>
        private void saveErrorResponse(IAsyncResult result)
        {
            Nullable<int> response = Microsoft.Xna.Framework.GamerServices.Guide.EndShowMessageBox(result);
            storageDeviceState = StorageDeviceState.Idle;

            if (response == 1)
            {
                disableSaving = true;
            }
            else
            {
                save(lastFileIndexAttemptedToSave);
            }
        }

        /// <summary>
        /// While any instance is busy, draws the disk icon at most once per frame, and only during
        /// the 2D pass.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            if (!diskIconDrawnThisFrame && Game1.drawPass == Game1.DrawPasses._2DPass && !disableSaving && storageDeviceState != StorageDeviceState.Idle)
            {
                Game1.spriteBatch.Draw(diskImage, diskIconPosition, Color.White);
                diskIconDrawnThisFrame = true;
            }

            base.Draw(gameTime);
        }

        /// <summary>
        /// Callback for the device selector. A thrown exception or a null device, such as when the
        /// player cancels, becomes SelectStorageDeviceError.
        /// </summary>
        private void showSelector(IAsyncResult result)
        {
            try
            {
                storageDevice = StorageDevice.EndShowSelector(result);
            }
            catch
            {
                storageDeviceState = StorageDeviceState.SelectStorageDeviceError;
                return;
            }
            if (storageDevice == null)
            {
                storageDeviceState = StorageDeviceState.SelectStorageDeviceError;
                return;
            }
            
            // A chosen device always leads straight into a load. performLoad will set Loading and
            // the load thread will read every registered file.
            storageDeviceState = StorageDeviceState.OpeningStorageDeviceForLoad;
            try
            {
                storageDevice.BeginOpenContainer("Minigame Marathon", new AsyncCallback(performLoad), null);
            }
            catch
            {
                storageDeviceState = StorageDeviceState.SelectStorageDeviceError;
                return;
            }
        }

        /// <summary>
        /// Calls the file's save callback, then packs each public field in order into
        /// dataAsByteArray. Supported field types are int, long, bool, string, the 2-D arrays of
        /// int, string and DateTime, and arrays of List of int, string and DateTime. Any other type
        /// throws, and the save thread records that as a save error.
        /// </summary>
        private void putDataStructureInByteArray(int fileIndex)
        {
            object o = saveFunctions[fileIndex]();

            List<byte> byteList = new List<byte>();

            for (int i = 0; i < structureFields[fileIndex].Length; i++)
            {
                object val = structureFields[fileIndex][i].GetValue(o);

                // An int is written as its 4 BitConverter bytes, in the platform's byte order.
                if (structureFields[fileIndex][i].FieldType == typeof(int))
                {
                    byte[] byteConversion = BitConverter.GetBytes((int)val);

                    for (int j = 0; j < byteConversion.Length; j++)
                    {
                        byteList.Add(byteConversion[j]);
                    }
                }
                else if (structureFields[fileIndex][i].FieldType == typeof(bool))
                {
                    // A bool takes one byte: 1 for true and 0 for false.
                    byteList.Add((byte)((bool)val ? 1 : 0));
                }
                else if (structureFields[fileIndex][i].FieldType == typeof(string))
                {
                    String stringVal = (String)val;
                    int stringLength = stringVal.Length;

                    // The length is written low byte first, one byte per loop. With 2 length
                    // bytes, a length of 300 gives 44 and then 1, and stringLength ends at 0.
                    for (int j = 0; j < bytesForStringLengths[fileIndex]; j++)
                    {
                        byteList.Add((byte)(stringLength % 256));
                        stringLength /= 256;
                    }
                    // Anything left over means the length did not fit. With 2 bytes, a length of
                    // 70000 gives 112 and 17 and leaves 1, so this throws.
                    if (stringLength != 0) throw new Exception("BS: String too long for number of bytes specified");

                    // Each character is cast to one byte, which keeps only its low 8 bits.
                    // Characters above 255 are stored with their upper bits dropped.
                    for (int j = 0; j < stringVal.Length; j++)
                    {
                        byteList.Add((byte)stringVal[j]);
                    }
                }
                else if (structureFields[fileIndex][i].FieldType == typeof(int[,]))
                {
                    // A 2-D int array is written as its two dimension lengths, then its values row
                    // by row. A 2x3 array takes 8 + 24 = 32 bytes.
                    int[,] intVal = (int[,])val;
                    for (int j = 0; j < 2; j++)
                    {
                        byte[] byteConversion = BitConverter.GetBytes(intVal.GetLength(j));

                        for (int k = 0; k < byteConversion.Length; k++)
                        {
                            byteList.Add(byteConversion[k]);
                        }
                    }
                    for (int j = 0; j < intVal.GetLength(0); j++)
                    {
                        for (int k = 0; k < intVal.GetLength(1); k++)
                        {
                            byte[] byteConversion = BitConverter.GetBytes(intVal[j, k]);

                            for (int l = 0; l < byteConversion.Length; l++)
                            {
                                byteList.Add(byteConversion[l]);
                            }
                        }
                    }
                }
                else if (structureFields[fileIndex][i].FieldType == typeof(string[,]))
                {
                    string[,] stringVal = (string[,])val;
                    for (int j = 0; j < 2; j++)
                    {
                        byte[] byteConversion = BitConverter.GetBytes(stringVal.GetLength(j));

                        for (int k = 0; k < byteConversion.Length; k++)
                        {
                            byteList.Add(byteConversion[k]);
                        }
                    }
                    for (int j = 0; j < stringVal.GetLength(0); j++)
                    {
                        for (int k = 0; k < stringVal.GetLength(1); k++)
                        {
                            // Each string in the grid is written like a single string field: its
                            // length bytes, then one byte per character.
                            int stringLength = stringVal[j, k].Length;

                            for (int m = 0; m < bytesForStringLengths[fileIndex]; m++)
                            {
                                byteList.Add((byte)(stringLength % 256));
                                stringLength /= 256;
                            }
                            if (stringLength != 0) throw new Exception("BS: String too long for number of bytes specified");

                            for (int l = 0; l < stringVal[j, k].Length; l++)
                            {
                                byteList.Add((byte)(stringVal[j, k][l]));
                            }
                        }
                    }
                }
                else if (structureFields[fileIndex][i].FieldType == typeof(DateTime[,]))
                {
                    // A DateTime is stored as its 8-byte Ticks value, which drops the DateTime's
                    // Kind.
                    DateTime[,] dateVal = (DateTime[,])val;
                    for (int j = 0; j < 2; j++)
                    {
                        byte[] byteConversion = BitConverter.GetBytes(dateVal.GetLength(j));

                        for (int k = 0; k < byteConversion.Length; k++)
                        {
                            byteList.Add(byteConversion[k]);
                        }
                    }

                    for (int j = 0; j < dateVal.GetLength(0); j++)
                    {
                        for (int k = 0; k < dateVal.GetLength(1); k++)
                        {
                            byte[] byteConversion = BitConverter.GetBytes(dateVal[j, k].Ticks);

                            for (int m = 0; m < byteConversion.Length; m++)
                            {
                                byteList.Add(byteConversion[m]);
                            }
                        }
                    }
                }
                else if (structureFields[fileIndex][i].FieldType == typeof(List<int>[]))
                {
                    // The array of lists is written as the array length, then for each list its
                    // count followed by its items. An array of two lists holding 3 and 0 ints
                    // takes 4 + (4 + 12) + 4 = 24 bytes.
                    List<int>[] listVal = (List<int>[])val;

                    byte[] byteConversion = BitConverter.GetBytes(listVal.Length);

                    for (int j = 0; j < byteConversion.Length; j++)
                    {
                        byteList.Add(byteConversion[j]);
                    }

                    for (int j = 0; j < listVal.Length; j++)
                    {
                        byteConversion = BitConverter.GetBytes(listVal[j].Count);

                        for (int k = 0; k < byteConversion.Length; k++)
                        {
                            byteList.Add(byteConversion[k]);
                        }
                        for (int k = 0; k < listVal[j].Count; k++)
                        {
                            byteConversion = BitConverter.GetBytes(listVal[j][k]);

                            for (int n = 0; n < byteConversion.Length; n++)
                            {
                                byteList.Add(byteConversion[n]);
                            }
                        }
                    }
                }
                else if (structureFields[fileIndex][i].FieldType == typeof(List<string>[]))
                {
                    List<string>[] listVal = (List<string>[])val;

                    byte[] byteConversion = BitConverter.GetBytes(listVal.Length);

                    for (int j = 0; j < byteConversion.Length; j++)
                    {
                        byteList.Add(byteConversion[j]);
                    }

                    for (int j = 0; j < listVal.Length; j++)
                    {
                        byteConversion = BitConverter.GetBytes(listVal[j].Count);

                        for (int k = 0; k < byteConversion.Length; k++)
                        {
                            byteList.Add(byteConversion[k]);
                        }
                        for (int k = 0; k < listVal[j].Count; k++)
                        {
                            // List strings use the same length bytes and character bytes as string
                            // fields, so the same length limit throws here.
                            int stringLength = listVal[j][k].Length;

                            for (int p = 0; p < bytesForStringLengths[fileIndex]; p++)
                            {
                                byteList.Add((byte)(stringLength % 256));
                                stringLength /= 256;
                            }
                            if (stringLength != 0) throw new Exception("BS: String too long for number of bytes specified");

                            for (int n = 0; n < listVal[j][k].Length; n++)
                            {
                                byteList.Add((byte)(listVal[j][k][n]));
                            }
                        }
                    }
                }
                else if (structureFields[fileIndex][i].FieldType == typeof(List<DateTime>[]))
                {
                    List<DateTime>[] listVal = (List<DateTime>[])val;

                    byte[] byteConversion = BitConverter.GetBytes(listVal.Length);

                    for (int j = 0; j < byteConversion.Length; j++)
                    {
                        byteList.Add(byteConversion[j]);
                    }

                    for (int j = 0; j < listVal.Length; j++)
                    {
                        byteConversion = BitConverter.GetBytes(listVal[j].Count);

                        for (int k = 0; k < byteConversion.Length; k++)
                        {
                            byteList.Add(byteConversion[k]);
                        }
                        for (int k = 0; k < listVal[j].Count; k++)
                        {
                            byteConversion = BitConverter.GetBytes(listVal[j][k].Ticks);

                            for (int l = 0; l < byteConversion.Length; l++)
                            {
                                byteList.Add(byteConversion[l]);
                            }
                        }
                    }
                }
                else if (structureFields[fileIndex][i].FieldType == typeof(long))
                {
                    // A long is written as its 8 BitConverter bytes.
                    long longVal = (long)val;
                    byte[] byteConversion = BitConverter.GetBytes(longVal);

                    for (int j = 0; j < byteConversion.Length; j++)
                    {
                        byteList.Add(byteConversion[j]);
                    }
                }
                else throw new Exception("BS: Field type not recognized (" + structureFields[fileIndex][i].FieldType + ") when saving structure.");
            }

            // A new buffer is allocated on every save, sized exactly to the serialized data.
            dataAsByteArray = new byte[byteList.Count];

            for (int i = 0; i < byteList.Count; i++)
            {
                // When encryption is on, each byte is XORed with the key entry at (uniqueCode +
                // position) % 1000. With code 250, byte 800 uses entry 50.
                dataAsByteArray[i] = encryptFiles[fileIndex] ? (byte)(byteList[i] ^ encryptionAlgorithm[(uniqueCodes[fileIndex] + i) % 1000]) : byteList[i];
            }
        }

        /// <summary>
        /// Each worker thread keeps its own container and async result, so load and save do not
        /// share these handles.
        /// </summary>
        private Thread loadThread;
        private Thread saveThread;
        private StorageContainer loadStorageContainer;
        private StorageContainer saveStorageContainer;
        private IAsyncResult loadIAsyncResult;
        private IAsyncResult saveIAsyncResult;

        /// <summary>
        /// Worker loop for loading. It polls every 100 ms until Game1.terminateThreads is set, and
        /// handles a load each time the state becomes Loading.
        /// </summary>
        private void loadOnSeparateThread()
        {
            Thread.CurrentThread.SetProcessorAffinity(5);

            while (!Game1.terminateThreads)
            {
                if (storageDeviceState == StorageDeviceState.Loading)
                {
                    // The list of failed files is rebuilt on each load.
                    filesThatFailedToLoad.Clear();
                    bool errorWhileLoading = false;

                    // Releases a container left open by an earlier load before opening the new
                    // one.
                    if (loadStorageContainer != null)
                    {
                        loadStorageContainer.Dispose();
                        loadStorageContainer = null;
                    }

                    Stream s = null;

                    for (int i = 0; i < filenames.Count; i++)
                    {
                        try
                        {
                            // The open is completed inside the first file's try. If it throws, the
                            // container stays null, so every file after it also throws, gets
                            // default data and is listed as failed.
                            if (i == 0)
                            {
                                loadStorageContainer = storageDevice.EndOpenContainer(loadIAsyncResult);
                            }

                            // A missing file is not an error: its type gets a default instance,
                            // just as an unreadable file does.
                            if (loadStorageContainer.FileExists(filenames[i]))
                            {
                                s = loadStorageContainer.OpenFile(filenames[i], FileMode.OpenOrCreate, FileAccess.Read);

                                dataAsByteArray = new byte[s.Length];
                                // The bytes read into the shared buffer are handed to
                                // putByteArrayIntoDataStructure with this file's index.
                                s.Read(dataAsByteArray, 0, dataAsByteArray.Length);

                                putByteArrayIntoDataStructure(i);
                            }
                            else
                            {
                                // Default data is an instance built by the type's constructor that
                                // takes one bool, called with true.
                                loadFunctions[i](Activator.CreateInstance(dataTypes[i], new object[] { true }));
                            }
                        }
                        catch
                        {
                            // Failed files still get default data, so every registered file has a
                            // value after a load even when the load errors.
                            loadFunctions[i](Activator.CreateInstance(dataTypes[i], new object[] { true }));
                            filesThatFailedToLoad.Add(filenames[i]);

                            errorWhileLoading = true;
                        }
                        finally
                        {
                            if (s != null) s.Close();
                        }
                    }

                    // After an error the container is kept open on purpose: loadErrorResponse may
                    // delete the failed files from it, and then disposes it.
                    if (!errorWhileLoading && loadStorageContainer != null)
                    {
                        loadStorageContainer.Dispose();
                    }

                    // Setting the state last signals the main thread that the load is done.
                    // LoadError makes the next Update show the load error box.
                    storageDeviceState = errorWhileLoading ? StorageDeviceState.LoadError : StorageDeviceState.Idle;
                }
                else
                {
                    Thread.Sleep(100);
                }
            }
        }

        /// <summary>
        /// Starts at 0 and is replaced by each save that begins from Idle.
        /// </summary>
        private int lastFileIndexAttemptedToSave = 0;

        /// <summary>
        /// Worker loop for saving. It runs only while the game window is active, so a save reached
        /// while the game is inactive waits in Saving until the game is active again.
        /// </summary>
        private void saveOnSeparateThread()
        {
            Thread.CurrentThread.SetProcessorAffinity(5);

            while (!Game1.terminateThreads)
            {
                if (storageDeviceState == StorageDeviceState.Saving && game.IsActive)
                {
                    bool errorWhileSaving = false;

                    if (saveStorageContainer != null)
                    {
                        saveStorageContainer.Dispose();
                        saveStorageContainer = null;
                    }

                    Stream s = null;

                    // The index passed to BeginOpenContainer comes back as AsyncState. The value
                    // -1 means every file.
                    int fileIndex = (int)saveIAsyncResult.AsyncState;
                    // The range is [start, end). Index -1 gives 0 to filenames.Count, and index 2
                    // gives only file 2.
                    int fileIndexStart = (fileIndex == -1 ? 0 : fileIndex);
                    int loopCountEnd = (fileIndex == -1 ? filenames.Count : fileIndex + 1);

                    for (int i = fileIndexStart; i < loopCountEnd; i++)
                    {
                        try
                        {
                            // The container is opened before the first file's data is
                            // serialized, so a serialization error fails only that file.
                            if (i == fileIndexStart)
                            {
                                saveStorageContainer = storageDevice.EndOpenContainer(saveIAsyncResult);
                            }

                            // Serialization fills the shared buffer just before the file is
                            // opened. If it throws, this file is not created or overwritten, and
                            // the loop goes on to the next file.
                            putDataStructureInByteArray(i);

                            // FileMode.Create replaces the previous contents of the file entirely.
                            s = saveStorageContainer.OpenFile(filenames[i], FileMode.Create);
                            s.Write(dataAsByteArray, 0, dataAsByteArray.Length);
                            s.Close();
                        }
                        catch
                        {
                            errorWhileSaving = true;
                        }
                        finally
                        {
                            if (s != null) s.Close();
                        }
                    }

                    // Unlike the load thread, the save thread always disposes its container,
                    // because the save error answers do not use it.
                    if (saveStorageContainer != null)
                    {
                        saveStorageContainer.Dispose();
                    }

                    // SaveError makes the next Update show the retry box. Idle lets Update start
                    // the next queued save.
                    storageDeviceState = errorWhileSaving ? StorageDeviceState.SaveError : StorageDeviceState.Idle;
                }
                else
                {
                    Thread.Sleep(100);
                }
            }
        }

        /// <summary>
        /// True only when every Storage that has been constructed is Idle. Instances are never
        /// removed from the list, so all of them are checked.
        /// </summary>
        public static bool allStorageIdle()
        {
            for (int i = 0; i < storageInstances.Count; i++)
            {
                if (storageInstances[i].storageDeviceState != StorageDeviceState.Idle)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Holds every Storage that has been constructed, for allStorageIdle.
        /// </summary>
        private static List<Storage> storageInstances = new List<Storage>();
    }
}
