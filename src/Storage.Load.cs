/*
 * Rebuilds a saved structure for one registered file slot from dataAsByteArray. It uses per-slot
 * tables indexed by fileIndex: the XOR flag, unique code, data type, field list, string-length
 * width and load function. The bytes are XORed back when the slot asks for it, then read in the
 * exact order of structureFields. readString handles every string, whether single or inside an
 * array or list. Any mismatch throws before loadFunctions is reached, so the load function only
 * receives a fully read instance.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace MinigameMarathon
{
    public partial class Storage
    {
        /// <summary>
        /// The inverse of putDataStructureInByteArray: undoes the XOR step, reads the fields of the
        /// registered type in the same order and hands the filled instance to the load function.
        /// Bad data throws (a cut-short file, bytes left over, or unique-code fields that do not
        /// hold the registered unique code), so the caller falls back to defaults.
        /// </summary>
        private void putByteArrayIntoDataStructure(int fileIndex)
        {
            // Works on a copy, so dataAsByteArray keeps the stored bytes.
            byte[] bytes = new byte[dataAsByteArray.Length];
            for (int i = 0; i < bytes.Length; i++)
            {
                // The key byte is picked by position plus the slot's unique code, wrapping at
                // 1000: with code 998, byte 3 uses entry 1. Applying the same XOR twice restores
                // the byte.
                bytes[i] = encryptFiles[fileIndex] ? (byte)(dataAsByteArray[i] ^ encryptionAlgorithm[(uniqueCodes[fileIndex] + i) % 1000]) : dataAsByteArray[i];
            }

            // BinaryReader reads numbers little-endian and throws EndOfStreamException when a read
            // runs past the end, which is how a cut-short file fails.
            BinaryReader reader = new BinaryReader(new MemoryStream(bytes));
            // The registered type needs a parameterless constructor; fields missing from
            // structureFields keep whatever that constructor sets.
            object o = Activator.CreateInstance(dataTypes[fileIndex]);

            // Fields are read strictly in structureFields order, which must match the written
            // order; a reordered field would read another field's bytes.
            for (int i = 0; i < structureFields[fileIndex].Length; i++)
            {
                Type fieldType = structureFields[fileIndex][i].FieldType;
                object val;

                if (fieldType == typeof(int))
                {
                    val = reader.ReadInt32();
                    // An int field whose name starts with uniqueCode acts as a check value,
                    // catching a file from another slot or bytes XORed with the wrong key.
                    if (structureFields[fileIndex][i].Name.StartsWith("uniqueCode") && (int)val != uniqueCodes[fileIndex])
                        throw new Exception("BS: Unique code does not match when loading structure.");
                }
                else if (fieldType == typeof(bool))
                {
                    // One byte; any nonzero value reads as true.
                    val = reader.ReadByte() != 0;
                }
                else if (fieldType == typeof(string))
                {
                    val = readString(reader, fileIndex);
                }
                else if (fieldType == typeof(int[,]))
                {
                    // C# evaluates the two sizes left to right, so the first Int32 is the length
                    // of dimension 0, and the values follow row by row. A negative size from bad
                    // data throws when the array is made.
                    int[,] intVal = new int[reader.ReadInt32(), reader.ReadInt32()];
                    for (int j = 0; j < intVal.GetLength(0); j++)
                        for (int k = 0; k < intVal.GetLength(1); k++)
                            intVal[j, k] = reader.ReadInt32();
                    val = intVal;
                }
                else if (fieldType == typeof(string[,]))
                {
                    string[,] stringVal = new string[reader.ReadInt32(), reader.ReadInt32()];
                    for (int j = 0; j < stringVal.GetLength(0); j++)
                        for (int k = 0; k < stringVal.GetLength(1); k++)
                            stringVal[j, k] = readString(reader, fileIndex);
                    val = stringVal;
                }
                else if (fieldType == typeof(DateTime[,]))
                {
                    // Each date is its Int64 tick count; new DateTime(ticks) gives a date of
                    // unspecified kind.
                    DateTime[,] dateVal = new DateTime[reader.ReadInt32(), reader.ReadInt32()];
                    for (int j = 0; j < dateVal.GetLength(0); j++)
                        for (int k = 0; k < dateVal.GetLength(1); k++)
                            dateVal[j, k] = new DateTime(reader.ReadInt64());
                    val = dateVal;
                }
                else if (fieldType == typeof(List<int>[]))
                {
                    // The array length comes first, then each list's own count and items, so an
                    // empty list takes only its count.
                    List<int>[] listVal = new List<int>[reader.ReadInt32()];
                    for (int j = 0; j < listVal.Length; j++)
                    {
                        int count = reader.ReadInt32();
                        listVal[j] = new List<int>();
                        for (int k = 0; k < count; k++)
                            listVal[j].Add(reader.ReadInt32());
                    }
                    val = listVal;
                }
                else if (fieldType == typeof(List<string>[]))
                {
                    List<string>[] listVal = new List<string>[reader.ReadInt32()];
                    for (int j = 0; j < listVal.Length; j++)
                    {
                        int count = reader.ReadInt32();
                        listVal[j] = new List<string>();
                        for (int k = 0; k < count; k++)
                            listVal[j].Add(readString(reader, fileIndex));
                    }
                    val = listVal;
                }
                else if (fieldType == typeof(List<DateTime>[]))
                {
                    List<DateTime>[] listVal = new List<DateTime>[reader.ReadInt32()];
                    for (int j = 0; j < listVal.Length; j++)
                    {
                        int count = reader.ReadInt32();
                        listVal[j] = new List<DateTime>();
                        for (int k = 0; k < count; k++)
                            listVal[j].Add(new DateTime(reader.ReadInt64()));
                    }
                    val = listVal;
                }
                else if (fieldType == typeof(long))
                {
                    val = reader.ReadInt64();
                }
                else throw new Exception("BS: Field type not recognized (" + fieldType + ") when loading structure.");

                // Set by reflection on the new instance, boxed as the field's exact type.
                structureFields[fileIndex][i].SetValue(o, val);
            }

            // Every byte must be consumed; leftover bytes mean the layout does not match the
            // registered fields.
            if (reader.BaseStream.Position != bytes.Length)
                throw new Exception("BS: Data left over after loading structure.");

            // Reached only after every field has been read and checked.
            loadFunctions[fileIndex](o);
        }

        /// <summary>
        /// A little-endian length in bytesForStringLength bytes, then one byte a character.
        /// </summary>
        private string readString(BinaryReader reader, int fileIndex)
        {
            int stringLength = 0;
            for (int j = 0; j < bytesForStringLengths[fileIndex]; j++)
            {
                // Little-endian: with two length bytes 0x05 then 0x01, the length is 5 + 1 * 256 =
                // 261.
                stringLength += reader.ReadByte() << (8 * j);
            }
            byte[] characters = reader.ReadBytes(stringLength);
            // ReadBytes returns fewer bytes at the end of the stream instead of throwing, so the
            // short read is turned into the same exception the other reads give.
            if (characters.Length != stringLength)
                throw new EndOfStreamException();

            char[] stringVal = new char[stringLength];
            for (int j = 0; j < stringLength; j++)
            {
                // Each byte becomes the character with that code, from 0 to 255.
                stringVal[j] = (char)characters[j];
            }
            return new string(stringVal);
        }
    }
}
