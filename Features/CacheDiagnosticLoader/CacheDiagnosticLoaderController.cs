/*
 * Writes parsed cache diagnostics onto target nodes and cores and moves bytes between the host and
 * target memory. LoadCacheDiagnostic sorts diagnostics by OverlayID, keeps them in
 * CacheDiagnosticsArray, expands node and core masks, and for each existing pair runs the register
 * setup and then a per-tag loader, each of which sets registers derived from StartAddr through
 * LoadCSRIP before writing the payload. FileDownload reloads diagnostics from that stored list by
 * overlay ID, so it needs an earlier LoadCacheDiagnostic. WriteBytesFromAddress returns target
 * bytes as text, looking in two sets of cache arrays before memory, and ReadBytesFromAddress
 * writes bytes queued by LoadInputByteBuffer to the target along the same lookup path.
 */
using LANLETRA.HDT.Functions.Memory;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.Functions.CacheArrays;
using LANLETRA.HDT.HDTLib;
using LANLETRA.HDT.HDTLib.Caches;
using System;
using System.Collections;
using System.Text;
using LANLETRA.HDT.Functions;

namespace LANLETRA.HDT.Features.CacheDiagnosticLoader
{
    public class CacheDiagnosticLoaderController : IHDTController
    {
        /// <summary>
        /// FileDownload maps byte i of its argument to the member with value i, so this order
        /// (DCACHE 0, L2CACHE 1, ICACHE 2, MAINMEM 3) matters.
        /// </summary>
        public enum CACHE_TYPE
        {
            DCACHE, L2CACHE, ICACHE, MAINMEM
        };

        /// <summary>
        /// Platform captured when the controller is built; LoadCSRIP uses it, while the other
        /// methods read Platform.Current at each call.
        /// </summary>
        private Platform               m_CurrPlatform;
        /// <summary>
        /// FIFO of bytes: LoadInputByteBuffer appends at the end, ReadBytesFromAddress consumes
        /// from the front.
        /// </summary>
        private ArrayList              m_ReadBytesFromAddressBuffer;
        private ArrayList              m_InputByteBuffer;
        /// <summary>
        /// Starts at 1.6 and becomes 1.7 once any loaded diagnostic uses a nonzero mask or ENM/ECM;
        /// it never goes back.
        /// </summary>
        public  string                 cdlVersion = "1.6";
        /// <summary>
        /// Null until LoadCacheDiagnostic runs; then the sorted list that
        /// LoadDiagFileByCacheOverlay searches.
        /// </summary>
        private ArrayList              CacheDiagnosticsArray;

        public CacheDiagnosticLoaderController()
        {
            m_CurrPlatform = Platform.Current; 
            m_ReadBytesFromAddressBuffer = new ArrayList();
            m_InputByteBuffer            = new ArrayList();
        }

        public void LoadCacheDiagnostic(ArrayList caches, int node, int core)
        {
            // Sorts the caller's list in place, so the caller sees the new order too.
            ArrayList cacheByOverlayId = SortCachesByOverlayID(caches);
            CacheDiagnosticsArray = cacheByOverlayId;
            bool done = false;
            foreach (CacheDiagnostic c in cacheByOverlayId)  //For-Each over Cache 
            {
                ArrayList localCore = new ArrayList();
                ArrayList localNodes = new ArrayList();
                // Without ENM a zero mask means the node passed in; otherwise bit i selects node
                // i, e.g. NodeMask 0b101 gives nodes 0 and 2. With ENM set and a zero mask the
                // list stays empty and nothing is loaded.
                if (!c.ENM && c.NodeMask == 0)
                {
                    localNodes.Add(node);
                }
                else
                {
                    uint myByte = (uint)c.NodeMask;
                    for (int i = 0; myByte > 0; myByte >>= 1)
                    {
                        if ((myByte & 1) > 0)
                        {
                            localNodes.Add(i);
                        }
                        i++;
                    }

                    // With ENM, a node index greater than Platform.Current.Count stops the whole
                    // load: the break below runs before this diagnostic is written, and later ones
                    // are skipped too.
                    if (c.ENM)
                    {
                        for (int j = 0; j < localNodes.Count; j++)
                        {
                            if ((int)localNodes[j] > Platform.Current.Count)
                            {
                                done = true;
                            }
                        }
                    }
                    cdlVersion = "1.7";
                }

                // Same decoding for cores; with ECM the bound is the core count of node 0,
                // whichever nodes are selected.
                if (!c.ECM && c.CoreMask == 0)
                {
                    localCore.Add(core);
                }
                else
                {
                    uint myByte = (uint)c.CoreMask;

                    for (int i = 0; myByte > 0; myByte >>= 1)
                    {
                        if ((myByte & 1) > 0)
                        {
                            localCore.Add(i);
                        }
                        i++;
                    }

                    if (c.ECM)
                    {
                        for (int j = 0; j < localCore.Count; j++)
                        {
                            if ((int)localCore[j] > ((Node)Platform.Current.NodeList[0]).Count)
                            {
                                done = true;
                            }
                        }
                    }
                    cdlVersion = "1.7";
                }

                if (done)
                {
                    break;
                }

                // Every node-core pair is tried; pairs that do not exist on the platform get no
                // setup and no record.
                for (int i = 0; i < localNodes.Count; i++)  //For-Each over Node from Node-Mask
                {
                    for (int j = 0; j < localCore.Count; j++)  //For-Each over Core from Core-Mask
                    {
                        int n = (int)localNodes[i];
                        int cr = (int)localCore[j];
                        if (Platform.Current.Count > n && // Check to see if Node and Core Exist
                            ((Node)Platform.Current.NodeList[n]).Count > cr)
                        {
                            // Setup and the NodesCoresLoaded entry happen for every existing pair,
                            // even when IDB is clear and no payload is written.
                            CacheDiagnostic.DiagnosticRegisterSetup(n, cr);
                            c.NodesCoresLoaded.Add("[" + n + ", " + cr + "] ");
                            // The whole FileTag must match, so a tag with extra characters before
                            // the name loads nothing.
                            if (c.FileTag == "ICLOAD" && c.IDB)
                            {
                                LoadICLOAD(c, n, cr);
                            }
                            if (c.FileTag == "DCLOAD" && c.IDB)
                            {
                                LoadDCLOAD(c, n, cr);
                            }
                            if (c.FileTag == "L2LOAD" && c.IDB)
                            {
                                LoadL2LOAD(c, n, cr);
                            }
                            if (c.FileTag == "MMLOAD" && c.IDB)
                            {
                                LoadMMLOAD(c, n, cr);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Loads every stored diagnostic whose OverlayID equals overlayId and whose tag fits the
        /// cache type, in sorted order; overlay 0 does nothing, and unlike LoadCacheDiagnostic the
        /// IDB flag is not checked.
        /// </summary>
        private void LoadDiagFileByCacheOverlay(byte overlayId, CACHE_TYPE type, int node, int core)
        {
            if (overlayId != 0)
            {
                foreach (CacheDiagnostic c in CacheDiagnosticsArray)
                {
                    if (c.OverlayID == overlayId)
                    {
                        if (c.FileTag == "ICLOAD" && type == CACHE_TYPE.ICACHE)
                        {
                            LoadICLOAD(c, node, core);
                        }
                        if (c.FileTag == "DCLOAD" && type == CACHE_TYPE.DCACHE)
                        {
                            LoadDCLOAD(c, node, core);
                        }
                        if (c.FileTag == "L2LOAD" && type == CACHE_TYPE.L2CACHE)
                        {
                            LoadL2LOAD(c, node, core);
                        }
                        if (c.FileTag == "MMLOAD" && type == CACHE_TYPE.MAINMEM)
                        {
                            LoadMMLOAD(c, node, core);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each loader sets the StartAddr-derived registers before writing, and passes the
        /// diagnostic's flags through to the cache-array write.
        /// </summary>
        private void LoadICLOAD(CacheDiagnostic d, int node, int core)
        {
            LoadCSRIP(d, node, core);

            ICacheData.WriteBlockExtra(d.DiagnosticData, d.StartAddr, node, core, d.BFB);
        }

        private void LoadDCLOAD(CacheDiagnostic d, int node, int core)
        {
            LoadCSRIP(d, node, core);

            DCacheData.WriteBlockExtra(d.DiagnosticData, d.StartAddr, node, core, d.BFB, d.WB, d.S, d.D, d.W, d.SMC, d.WBL2);
        }

        private void LoadL2LOAD(CacheDiagnostic d, int node, int core)
        {
            LoadCSRIP(d, node, core);

            L2CacheData.WriteBlockExtra(d.DiagnosticData, d.StartAddr, node, core, d.BFB, d.S, d.D, d.IxD);
        }

        private void LoadMMLOAD(CacheDiagnostic d, int node, int core)
        {
            LoadCSRIP(d, node, core);

            // Writes the payload to target memory at StartAddr as a logical address, with length
            // equal to the payload size.
            MemDisasmObj m_CurrentDisasmObj = new MemDisasmObj();
            m_CurrentDisasmObj.Create(Platform.Current[node, core], (ulong)0, d.StartAddr, ADDRESS_TYPE.LOGICAL,
                        (uint)d.DiagnosticData.Length, true, (ulong)64 * 9, 0);
            ((DisasmDataObj)m_CurrentDisasmObj).SetMemBytes(0, d.DiagnosticData, true);
            ((DisasmDataObj)m_CurrentDisasmObj).WriteTarget();
        }

        /// <summary>
        /// With SCSB, StartAddr is split: the first register gets bits 4 to 19, the second
        /// StartAddr with its low and top four bits cleared, and, if SIPB, the third gets the low
        /// four bits; e.g. 0x12345 gives 0x1234, 0x12340 and 0x5. With only SIPB the third register
        /// gets StartAddr whole.
        /// </summary>
        private void LoadCSRIP(CacheDiagnostic d, int node, int core)
        {
            if (d.SCSB)
            {
                Register csReg = m_CurrPlatform[node, core].RegisterArray.RegByID("200000000E1");
                csReg.Value = (d.StartAddr >> 4) & 0xFFFF;
                // Notifications are off for the write and set back to true afterwards, whatever
                // they were before.
                csReg.NotifyWriteChange = false;
                csReg.WriteReadTarget();
                csReg.NotifyWriteChange = true;

                Register baseReg = m_CurrPlatform[node, core].RegisterArray.RegByID("200000000A1");
                baseReg.Value = (d.StartAddr) & 0x0FFFFFFFFFFFFFF0UL;
                baseReg.NotifyWriteChange = false;
                baseReg.WriteReadTarget();
                baseReg.NotifyWriteChange = true;

                if (d.SIPB)
                {
                    Register ripReg = m_CurrPlatform[node, core].RegisterArray.RegByID("10000000009");
                    ripReg.Value = (d.StartAddr) & 0xF;
                    ripReg.NotifyWriteChange = false;
                    ripReg.WriteReadTarget();
                    ripReg.NotifyWriteChange = true;
                }
            }
            else if (d.SIPB)
            {
                Register ripReg = m_CurrPlatform[node, core].RegisterArray.RegByID("10000000009");
                ripReg.Value = (d.StartAddr);
                ripReg.NotifyWriteChange = false;
                ripReg.WriteReadTarget();
                ripReg.NotifyWriteChange = true;
            }
        }

        /// <summary>
        /// ArrayList.Sort is not stable, so diagnostics with equal OverlayID may come out in any
        /// order; the same list object is returned.
        /// </summary>
        public ArrayList SortCachesByOverlayID(ArrayList caches)
        {
            CacheComparer cComp = new CacheComparer();
            caches.Sort(cComp);
            return caches;
        }

        /// <summary>
        /// Returns numBytes of target data from startAddr as ASCII text, one 64-byte line per pass:
        /// cache arrays 4 and 1 are tried first, then arrays 31 and 30, then memory.
        /// </summary>
        public string WriteBytesFromAddress(ulong startAddr, ulong numBytes, int node, int core)
        {
            string writtenText = "";
            Encoding ascii = Encoding.ASCII;
            ulong currentAddr = startAddr;
            // One extra line is added so the last partial line is covered; e.g. numBytes 100 gives
            // n = 164, three passes and 192 bytes read.
            long n = (long)numBytes + 64;
            bool draminWay = false;
            CacheArray l1CacheData, l1DTag;
            RegisterField writtenBytesField, tagField;
            while (n > 0)
            {
                draminWay = false;
                l1CacheData = Platform.Current[node, core].CacheArray.CacheArrayByID(4);
                l1DTag = Platform.Current[node, core].CacheArray.CacheArrayByID(1);

                writtenBytesField = l1CacheData.GetField("Index");
                tagField = l1DTag.GetField("Tag");

                ulong index = HDTUtilities.GetBitsValue(currentAddr, writtenBytesField.StartBit, writtenBytesField.EndBit);
                ulong tag = HDTUtilities.GetBitsValue(currentAddr, tagField.StartBit, tagField.EndBit);

                // Ways are searched in order, and the first valid entry whose tag matches supplies
                // the whole line, bank by bank, each bank's 64-bit value turned into 8 bytes in
                // machine byte order.
                for (int ways = 0; ways < l1DTag.MaxWay; ways++)
                {
                    l1DTag.Reset();
                    l1DTag.SetFieldValue("Index", index);
                    l1DTag.SetFieldValue("WAY", (ulong)ways);
                    l1DTag.Read();

                    if (l1DTag.GetField("V").Value == 1)
                    {
                        if (l1DTag.GetField("Tag").Value == tag)
                        {
                            for (int banks = 0; banks < l1CacheData.MaxBank; banks++)
                            {
                                l1CacheData.SetFieldValue("Index", index);
                                l1CacheData.SetFieldValue("WAY", (ulong)ways);
                                l1CacheData.SetFieldValue("Bank", (ulong)banks);
                                l1CacheData.Read();
                                byte[] bytes = BitConverter.GetBytes(l1CacheData.GetField("Data").Value);
                                // ASCII decoding gives one character per byte, with bytes above
                                // 0x7F as '?', so character offsets stay equal to byte offsets.
                                char[] characterArray = new char[ascii.GetCharCount(bytes, 0, bytes.Length)];
                                ascii.GetChars(bytes, 0, bytes.Length, characterArray, 0);
                                writtenText += new string(characterArray);
                            }
                            draminWay = true;
                            break;
                        }
                    }
                }

                if (!draminWay)
                {
                    l1CacheData = Platform.Current[node, core].CacheArray.CacheArrayByID(31);
                    l1DTag = Platform.Current[node, core].CacheArray.CacheArrayByID(30);

                    writtenBytesField = l1CacheData.GetField("Index");
                    tagField = l1DTag.GetField("Tag");

                    index = HDTUtilities.GetBitsValue(currentAddr, writtenBytesField.StartBit, writtenBytesField.EndBit);
                    tag = HDTUtilities.GetBitsValue(currentAddr, tagField.StartBit, tagField.EndBit);

                    for (int ways = 0; ways < l1DTag.MaxWay; ways++)
                    {
                        l1DTag.Reset();
                        l1DTag.SetFieldValue("Index", index);
                        l1DTag.SetFieldValue("WAY", (ulong)ways);
                        l1DTag.Read();

                        // In this second set, a hit needs bit 2 of State instead of V.
                        if ((l1DTag.GetField("State").Value & 0x4) > 0)
                        {
                            if (l1DTag.GetField("Tag").Value == tag)
                            {
                                for (int banks = 0; banks < l1CacheData.MaxBank; banks++)
                                {
                                    l1CacheData.SetFieldValue("Index", index);
                                    l1CacheData.SetFieldValue("WAY", (ulong)ways);
                                    l1CacheData.SetFieldValue("Bank", (ulong)banks);
                                    l1CacheData.Read();
                                    byte[] bytes = BitConverter.GetBytes(l1CacheData.GetField("Data").Value);
                                    char[] characterArray = new char[ascii.GetCharCount(bytes, 0, bytes.Length)];
                                    ascii.GetChars(bytes, 0, bytes.Length, characterArray, 0);
                                    writtenText += new string(characterArray);
                                }
                                draminWay = true;
                                break;
                            }
                        }
                    }

                    if (!draminWay)
                    {
                        // Memory fallback reads the 64-byte line containing currentAddr, aligned
                        // down to a multiple of 64.
                        MemDisasmObj disasmObj = new MemDisasmObj();
                        disasmObj.Create(Platform.Current[node, core], (ulong)0, currentAddr & ~(ulong)0x3f, ADDRESS_TYPE.LOGICAL, 
                            (uint)64, false, (ulong)64, 0);
                        ((DisasmDataObj)disasmObj).ReadTarget();
                        byte[] DRAMbytes = ((DisasmDataObj)disasmObj).GetMemBytes(0, ((DisasmDataObj)disasmObj).NumOfBytes);
                        char[] DRAMcharacterArray = new char[ascii.GetCharCount(DRAMbytes, 0, DRAMbytes.Length)];
                        ascii.GetChars(DRAMbytes, 0, DRAMbytes.Length, DRAMcharacterArray, 0);
                        writtenText += new string(DRAMcharacterArray);
                    }
                }
                n -= 64;
                currentAddr += 64;
            }
            // currentAddr has advanced by whole lines, so its low six bits still equal startAddr's
            // offset in the first line; e.g. startAddr 0x1010 and numBytes 100 keep characters 16
            // to 115.
            writtenText = writtenText.Substring((int)(currentAddr & 0x3f), (int)numBytes);
            // Newlines are widened to Environment.NewLine, so the result can be longer than
            // numBytes.
            writtenText = writtenText.Replace("\n", Environment.NewLine);
            return writtenText;
        }
        /// <summary>
        /// Writes to the target despite the name: each address from startAddress takes the next
        /// byte from the front of the buffer, stored into a matching cache line in arrays 4/1 or
        /// 31/30, else into memory. It stops after numBytes bytes or right after writing a '\n' and
        /// returns the count written; e.g. buffer "hi\n" with numBytes 10 writes 3 bytes and
        /// returns 3.
        /// </summary>
        public ulong ReadBytesFromAddress(ulong startAddress, ulong numBytes, int node, int core)
        {
            bool eof = false;
            ulong n = numBytes;
            ulong currentAddr = startAddress;
            int loc;
            int bytesCounter = 0;
            byte myByte;

            CacheArray l1CacheData, l1DTag;
            RegisterField writtenBytesField, tagField;
            bool writtenToCache;
            while(n > 0 && !eof)
            {
                writtenToCache = false;
                // The buffer must not be empty here, or index 0 throws
                // ArgumentOutOfRangeException; LoadInputByteBuffer ends each string with '\n' so
                // the loop stops on it.
                myByte = (byte)m_ReadBytesFromAddressBuffer[0];
                // Offset in the 64-byte line, which picks the bank (loc / 8) and the byte inside
                // it (loc % 8); e.g. loc 43 is bank 5, byte 3.
                loc = (int)currentAddr & (64 - 1);

                // The newline itself is still written; eof only ends the loop after this pass.
                if (myByte == '\n')
                {
                    eof = true;
                }

                l1CacheData = Platform.Current[node, core].CacheArray.CacheArrayByID(4);
                l1DTag      = Platform.Current[node, core].CacheArray.CacheArrayByID(1);

                writtenBytesField = l1CacheData.GetField("Index");
                tagField = l1DTag.GetField("Tag");

                ulong index = HDTUtilities.GetBitsValue(currentAddr, writtenBytesField.StartBit, writtenBytesField.EndBit);
                ulong tag = HDTUtilities.GetBitsValue(currentAddr, tagField.StartBit, tagField.EndBit);

                for (int ways = 0; ways < l1DTag.MaxWay; ways++)
                {
                    l1DTag.SetFieldValue("Index", index);
                    l1DTag.SetFieldValue("WAY", (ulong)ways);
                    l1DTag.Read();

                    if (l1DTag.GetField("V").Value == 1)
                    {
                        if (l1DTag.GetField("Tag").Value == tag)
                        {
                            ulong bankNum = (ulong)(loc / 8);
                            bytesCounter = loc % 8;
                            l1CacheData.SetFieldValue("Index", index);
                            l1CacheData.SetFieldValue("WAY", (ulong)ways);
                            l1CacheData.SetFieldValue("Bank", bankNum);
                            l1CacheData.Read();
                            ulong data = l1CacheData.GetField("Data").Value;
                            // Read-modify-write of one 8-byte bank, so only the target byte
                            // changes.
                            byte[] dataBytes = BitConverter.GetBytes(data);
                            dataBytes[bytesCounter] = (byte)myByte;
                            data = BitConverter.ToUInt64(dataBytes, 0);
                            l1CacheData.SetFieldValue("Index", index);
                            l1CacheData.SetFieldValue("WAY", (ulong)ways);
                            l1CacheData.SetFieldValue("Bank", bankNum);
                            l1CacheData.SetFieldValue("Data", data);
                            l1CacheData.Write();
                            writtenToCache = true;
                            break;
                        }
                    }
                }

                if (!writtenToCache)
                {
                    l1CacheData = Platform.Current[node, core].CacheArray.CacheArrayByID(31);
                    l1DTag = Platform.Current[node, core].CacheArray.CacheArrayByID(30);

                    writtenBytesField   = l1CacheData.GetField("Index");
                    tagField            = l1DTag.GetField("Tag");

                    index = HDTUtilities.GetBitsValue(currentAddr, writtenBytesField.StartBit, writtenBytesField.EndBit);
                    tag = HDTUtilities.GetBitsValue(currentAddr, tagField.StartBit, tagField.EndBit);

                    for (int ways = 0; ways < l1DTag.MaxWay; ways++)
                    {
                        l1DTag.SetFieldValue("Index", index);
                        l1DTag.SetFieldValue("WAY", (ulong)ways);
                        l1DTag.Read();

                        if ((l1DTag.GetField("State").Value & 0x4) > 0)
                        {
                            if (l1DTag.GetField("Tag").Value == tag)
                            {
                                ulong bankNum = (ulong)(loc / 8);
                                bytesCounter = loc % 8;
                                l1CacheData.SetFieldValue("Index", index);
                                l1CacheData.SetFieldValue("WAY", (ulong)ways);
                                l1CacheData.SetFieldValue("Bank", bankNum);
                                l1CacheData.Read();
                                ulong data = l1CacheData.GetField("Data").Value;
                                byte[] dataBytes = BitConverter.GetBytes(data);
                                dataBytes[bytesCounter] = (byte)myByte;
                                data = BitConverter.ToUInt64(dataBytes, 0);
                                l1CacheData.SetFieldValue("Index", index);
                                l1CacheData.SetFieldValue("WAY", (ulong)ways);
                                l1CacheData.SetFieldValue("Bank", bankNum);
                                l1CacheData.SetFieldValue("Data", data);
                                l1CacheData.Write();
                                writtenToCache = true;
                                break;
                            }
                        }
                    }
                    if (!writtenToCache)
                    {
                        // Memory fallback writes just this one byte at currentAddr.
                        MemDisasmObj disasmObj = new MemDisasmObj();
                        disasmObj.Create(Platform.Current[node, core], (ulong)0, currentAddr, ADDRESS_TYPE.LOGICAL,
                            8, true, (ulong)64 * 9, 0);
                        byte[] myWritingByte = new byte[1];
                        myWritingByte[0] = (byte)myByte;
                        ((DisasmDataObj)disasmObj).SetMemBytes(0, myWritingByte, true);
                        ((DisasmDataObj)disasmObj).WriteTarget();
                    }
                }
                // Consumed bytes are removed; bytes beyond numBytes stay queued for the next call.
                m_ReadBytesFromAddressBuffer.RemoveAt(0);

                currentAddr++;
                n--;
            }
            return (numBytes - n);
        }

        /// <summary>
        /// Each byte of filesToDownload, low byte first on little-endian machines, names an overlay
        /// for one cache type; e.g. 0x00000302 loads overlay 2 for DCACHE and 3 for L2CACHE and
        /// skips the zero bytes. Needs LoadCacheDiagnostic to have run first.
        /// </summary>
        public void FileDownload(int filesToDownload, int node, int core)
        {
            byte[] intBytes = BitConverter.GetBytes(filesToDownload);
            for (int i = (int)CACHE_TYPE.DCACHE; i <= (int)CACHE_TYPE.MAINMEM; i++)
            {
                LoadDiagFileByCacheOverlay(intBytes[i], (CACHE_TYPE)CACHE_TYPE.DCACHE + i, node, core);
            }
        }

        /// <summary>
        /// Queues dataString as ASCII, with non-ASCII characters as '?', then adds the '\n' that
        /// ReadBytesFromAddress stops on; a '\n' inside the string stops it earlier.
        /// </summary>
        public void LoadInputByteBuffer(string dataString)
        {
            Encoding ascii = Encoding.ASCII;
            byte endLine = (byte)'\n';
            byte[] bytes = ascii.GetBytes(dataString);
            for (int i = 0; i < bytes.Length; i++)
            {
                m_ReadBytesFromAddressBuffer.Add(bytes[i]);
            }
            m_ReadBytesFromAddressBuffer.Add(endLine);
        }
    }
}
