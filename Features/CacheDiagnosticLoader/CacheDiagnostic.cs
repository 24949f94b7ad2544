/*
 * Parses cache diagnostic files, each a 64-byte header followed by a payload. LoadDiagnosticPath
 * scans a directory and runs ValidateDiagnosticFile on each file's first 64 bytes to pick
 * candidates. BuildCacheDiagnostic then parses the full file through the private constructor,
 * checks the payload CRC and length, and the results are collected. The list goes to
 * CacheDiagnosticLoaderController.LoadCacheDiagnostic, which sorts it by OverlayID and calls
 * DiagnosticRegisterSetup for each target node and core before writing the payload. A file that
 * fails is reported to an optional text box and skipped.
 */
using LANLETRA.HDT.Functions.Memory;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.HDTLib;
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace LANLETRA.HDT.Features.CacheDiagnosticLoader
{
    /// <summary>
    /// Each instance represents a cache diagnostic loaded.
    /// </summary>
    public class CacheDiagnostic
    {
        /// <summary>
        /// Payload bytes: FileSize bytes copied from offset 64 of the file; only these are covered
        /// by the CRC check.
        /// </summary>
        public byte[] DiagnosticData;
        /// <summary>
        /// Filled by CacheDiagnosticLoaderController.LoadCacheDiagnostic with one "[node, core] "
        /// string per target it set up.
        /// </summary>
        public ArrayList NodesCoresLoaded;
        public string Path = "";
        /// <summary>
        /// Header tag text up to its first NUL, e.g. ICLOAD; the controller picks the loader by
        /// exact match on this.
        /// </summary>
        public string FileTag = "";
        public int FileSize = 0;
        public int CRC = 0;
        public int MinCacheSize = 0;
        public int Version = 0;
        /// <summary>
        /// Flag word from header offset 24; the constructor splits bits 31 to 27 and 8 to 0 into
        /// the bool fields below, and other bits are ignored.
        /// </summary>
        public int Type = 0;
        /// <summary>
        /// Eight-byte value at offset 32, used as the load address and, when SCSB or SIPB is set,
        /// to derive register values.
        /// </summary>
        public ulong StartAddr = 0;
        /// <summary>
        /// Sort key for the controller; FileDownload can only select IDs 1 to 255, as it passes the
        /// ID as a byte and ignores zero.
        /// </summary>
        public int OverlayID = 0;
        /// <summary>
        /// Bit i selects core i; with ECM clear, zero means the core passed to the controller.
        /// </summary>
        public int CoreMask = 0;
        /// <summary>
        /// Bit i selects node i; with ENM clear, zero means the node passed to the controller.
        /// </summary>
        public int NodeMask = 0;
        public bool ISB = false;
        public bool BFB = false;
        public bool IDB = false;
        public bool ENM = false;
        public bool ECM = false;
        public bool WBL2 = false;
        public bool W = false;
        public bool SMC = false;
        public bool WB = false;
        public bool IxD = false;
        public bool D = false;
        public bool S = false;
        public bool SCSB = false;
        public bool SIPB = false;

        /// <summary>
        /// Reads header fields at fixed offsets in the machine's byte order (little-endian on x86)
        /// and copies the payload; throws IndexOutOfRangeException when the array holds fewer than
        /// 64 + FileSize bytes. Callers check the tag first.
        /// </summary>
        private CacheDiagnostic(byte[] diagBytes)
        {
            FileSize = BitConverter.ToInt32(diagBytes, 8);
            CRC = BitConverter.ToInt32(diagBytes, 12);
            MinCacheSize = BitConverter.ToInt32(diagBytes, 16);
            Version = BitConverter.ToInt32(diagBytes, 20);
            Type = BitConverter.ToInt32(diagBytes, 24);
            StartAddr = BitConverter.ToUInt64(diagBytes, 32);
            OverlayID = BitConverter.ToInt32(diagBytes, 40);
            CoreMask = BitConverter.ToInt32(diagBytes, 44);
            NodeMask = BitConverter.ToInt32(diagBytes, 48);
            
            // Bit 31 is tested with a long mask because int 1<<31 is negative; Type is
            // sign-extended, so a negative Type still yields 0x80000000 here and sets ISB.
            if ((Type & ((long)1<<31)) > 0)
            {
                ISB = true;
            }
            if ((Type & ((int)1<<30)) > 0)
            {
                BFB = true;
            }
            if ((Type & ((int)1<<29)) > 0)
            {
                IDB = true;
            }
            if ((Type & ((int)1<<28)) > 0)
            {
                ECM = true;
            }
            if ((Type & ((int)1<<27)) > 0)
            {
                ENM = true;
            }
            if ((Type & ((int)1<<8)) > 0)
            {
                WBL2 = true;
            }
            if ((Type & ((int)1<<7)) > 0)
            {
                W = true;
            }
            if ((Type & ((int)1<<6)) > 0)
            {
                SMC = true;
            }
            if ((Type & ((int)1<<5)) > 0)
            {
                WB = true;
            }
            if ((Type & ((int)1<<4)) > 0)
            {
                IxD = true;
            }
            if ((Type & ((int)1<<3)) > 0)
            {
                D = true;
            }
            if ((Type & ((int)1<<2)) > 0)
            {
                S = true;
            }
            if ((Type & ((int)1<<1)) > 0)
            {
                SCSB = true;
            }
            if ((Type & ((int)1<<0)) > 0)
            {
                SIPB = true;
            }

            // Payload length comes from the header, not the array; bytes past 64 + FileSize are
            // left out here and caught by the size check in BuildCacheDiagnostic.
            DiagnosticData = new Byte[FileSize];
            for (int i = 0; i < FileSize; i++)
            {
                DiagnosticData[i] = diagBytes[i + 64];
            }
            NodesCoresLoaded = new ArrayList();
        }

        

        /// <summary>
        /// Header-only check: true only for an array of exactly 64 bytes whose first 8 bytes, read
        /// as ASCII, contain one of the four tags at any position. LoadDiagnosticPath passes just
        /// the header, and a whole file fails this test.
        /// </summary>
        public static bool ValidateDiagnosticFile(byte[] diagBytes)
        {
            Encoding ascii = Encoding.ASCII;
            if (diagBytes.Length == 64)
            {
                int i; 
                Byte[] tagBytes = new Byte[8];
                for (i = 0; i < 8; i++)
                {
                    tagBytes[i] = diagBytes[i];
                }
                Char[] tagCharArray = new Char[ascii.GetCharCount(tagBytes, 0, tagBytes.Length)];
                ascii.GetChars(tagBytes, 0, tagBytes.Length, tagCharArray, 0);
                string tagString = new string(tagCharArray);
                if (tagString.IndexOf("ICLOAD") >= 0 ||
                    tagString.IndexOf("DCLOAD") >= 0 ||
                    tagString.IndexOf("L2LOAD") >= 0 ||
                    tagString.IndexOf("MMLOAD") >= 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Parses a complete file; returns null when it has 64 bytes or fewer or no known tag, and
        /// throws DiagException when the CRC or length does not match.
        /// </summary>
        public static CacheDiagnostic BuildCacheDiagnostic(byte[] diagBytes)
        {
            Encoding ascii = Encoding.ASCII;
            if (diagBytes.Length > 64)
            {
                int i;
                Byte[] tagBytes = new Byte[8];
                for (i = 0; i < 8; i++)
                {
                    tagBytes[i] = diagBytes[i];
                }
                Char[] tagCharArray = new Char[ascii.GetCharCount(tagBytes, 0, tagBytes.Length)];
                ascii.GetChars(tagBytes, 0, tagBytes.Length, tagCharArray, 0);
                string tagString = new string(tagCharArray);
                if (tagString.IndexOf("ICLOAD") >= 0 ||
                    tagString.IndexOf("DCLOAD") >= 0 ||
                    tagString.IndexOf("L2LOAD") >= 0 ||
                    tagString.IndexOf("MMLOAD") >= 0)
                {
                    CacheDiagnostic diagnosticRead = new CacheDiagnostic(diagBytes);
                    // Cuts the tag at its first NUL, so "ICLOAD\0\0" becomes "ICLOAD"; a tag with
                    // no NUL makes IndexOf return -1 and Substring throw
                    // ArgumentOutOfRangeException.
                    diagnosticRead.FileTag = tagString.Substring(0, tagString.IndexOf('\0'));
                    // Init runs before each computation; Crc32 covers only the payload, and its
                    // first four bytes are compared with the header's CRC field.
                    CRC32.Init();
                    byte[] crc32Bytes = CRC32.Crc32(diagnosticRead.DiagnosticData);
                    int diagCRC32 = BitConverter.ToInt32(crc32Bytes, 0);
                    if (diagCRC32 != diagnosticRead.CRC)
                    {
                        throw new DiagException(DiagException.EXCEPTION_CODE.CRC_MISMATCH);
                    }
                    else if (diagBytes.Length - 64 != diagnosticRead.DiagnosticData.Length)
                    {
                        // Reached when the file has bytes beyond 64 + FileSize, since the CRC over
                        // the payload alone still matched; e.g. 168 bytes with FileSize 100 gives
                        // 104 against 100.
                        throw new DiagException(DiagException.EXCEPTION_CODE.FILE_SIZE_MISMATCH);
                    }
                    return diagnosticRead;
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Function that given a path of diagnostics, reads those diagnostics and loads them onto the target
        /// </summary>
        /// <param name="diagPath"> Location of the diagnostic files to load</param>
        /// <param name="textBox"> Textbox to print errors to, may be null</param>
        public static ArrayList LoadDiagnosticPath(string diagPath, RichTextBox textBox, CacheDiagnosticLoaderController cdlController, int node, int core)
        {
            Byte[] diagBytes, diagHeaderBytes;
            CacheDiagnostic d;
            ArrayList diagnosticReads = new ArrayList();
            // Only files directly in diagPath are scanned, in the order Directory.GetFiles returns
            // them; subdirectories are not searched.
            string[] directoryFiles = Directory.GetFiles(diagPath);
            bool diagAfterScan;
            FileStream diagFile;

            foreach (string file in directoryFiles)
            {
                try
                {
                    // Reset for each file so a skipped file cannot reuse the previous file's flag
                    // or bytes.
                    diagAfterScan = false;
                    diagBytes = null;
                    diagFile = new FileStream(file, FileMode.Open, FileAccess.Read);
                    if (diagFile.Length < 64 )
                    {
                        diagAfterScan = false;
                        //Invalid Diagnostic File!
                    }
                    else
                    {
                        diagHeaderBytes = new Byte[64];
                        // Only the header is read and validated; the stream is then reopened so
                        // the full read starts again at offset 0.
                        diagFile.Read(diagHeaderBytes, 0, 64);
                        diagFile.Close();
                        diagFile = new FileStream(file, FileMode.Open, FileAccess.Read);
                        if (ValidateDiagnosticFile(diagHeaderBytes))
                        {
                            diagBytes = new Byte[diagFile.Length];
                            diagFile.Read(diagBytes, 0, (int)diagFile.Length);
                            diagAfterScan = true;
                        }
                        else
                        {
                            diagAfterScan = false;
                        }
                    }
                    diagFile.Close();
                    if (diagAfterScan)
                    {
                        // Null means BuildCacheDiagnostic rejected the file without throwing, so
                        // it is left out.
                        d = BuildCacheDiagnostic(diagBytes);
                        if (d != null)
                        {
                            d.Path = file;
                            diagnosticReads.Add(d);
                        }
                    }
                }
                catch (Exception e)
                {
                    // An exception ends processing of this file only; DiagException is shown with
                    // its code, e.g. "(CRC_MISMATCH)", other exceptions by message, and nothing is
                    // shown when textBox is null.
                    DiagException de = (e as DiagException);
                    if (de != null)
                    {
                        if (textBox != null)
                        {
                            textBox.Text += "Error in file: " + file +
                                " (" + de.ExceptionCode.ToString() + ")" +
                                Environment.NewLine;
                        }
                    }
                    else
                    {
                        if (textBox != null)
                        {
                            textBox.Text += e.Message + Environment.NewLine;
                        }
                    }
                }
            }
            // The controller sorts this list in place by OverlayID and loads it onto the target,
            // so the returned list is in OverlayID order with NodesCoresLoaded filled.
            cdlController.LoadCacheDiagnostic(diagnosticReads, node, core);
            return diagnosticReads;
        }

        /// <summary>
        /// Run for one node and core before a payload is written: writes 0x10 to the first
        /// register, sets only the HDT_DBG field of the second, and writes 0x806 to the third, each
        /// with a write and read-back.
        /// </summary>
        public static void DiagnosticRegisterSetup(int node, int core)
        {
            Register tapCachingEn = Platform.Current[node, core].RegisterArray.RegByID("20000000000");
            tapCachingEn.Value = (ulong)(1 << 4);
            tapCachingEn.WriteReadTarget();

            Register hdtDebug = Platform.Current[node, core].RegisterArray.RegByID("300C001100A");
            // Read first so the other fields of this register keep their current target values
            // when HDT_DBG changes.
            hdtDebug.ReadTarget();
            hdtDebug.SetFieldValue("HDT_DBG", 1);
            hdtDebug.WriteReadTarget();

            Register PPR_PWR = Platform.Current[node, core].RegisterArray.RegByID("300000002FF");
            PPR_PWR.Value = 0x806;
            PPR_PWR.WriteReadTarget();
        }
    }
}
