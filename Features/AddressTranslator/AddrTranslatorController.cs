using System;
using System.Collections;

using LANLETRA.HDT.Functions;
using LANLETRA.HDT.HDTLib;

using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions.OperatingMode;
using LANLETRA.HDT.HDTLib.SmartProgressBar;

namespace LANLETRA.HDT.Features.AddressTranslator
{
    /// <summary>
    /// Address Translator controller. Implementes IHDTController interface
    /// </summary>
	public class AddrTranslatorController : IHDTController
	{
		# region private attributes
		/// <summary>
		/// List of <see cref="HDTGridObject"/> to be displayed for the results
		/// </summary>
		private ArrayList m_gridObjects;

		/// <summary>
		/// Results from translation alg. contains all entries node and core.
		/// </summary>
		private ArrayList m_translationData;

		/// <summary>
		/// True if the SmartProgressBar is being used
		/// </summary>
        private bool m_useSPB;

        /// <summary>
        /// Physical address being translated to linear addresses
        /// </summary>
        private ulong m_physicalAddress;

        /// <summary>
        /// Core the physical to linear translation applies to
        /// </summary>
        private Core m_core;

        /// <summary>
        /// Page translation used for the physical to linear search
        /// </summary>
        private PageTranslation m_pageTrans;

        /// <summary>
        /// Enumerator over the tables of the current level
        /// </summary>
        private IEnumerator m_tableIndex;

        /// <summary>
        /// Entries collected for the next level tables
        /// </summary>
        private ArrayList m_newEntries;

        /// <summary>
        /// Enumerator over the entries of the current table
        /// </summary>
        private IEnumerator m_dataIndex;

        /// <summary>
        /// Pages already read on the current level
        /// </summary>
        private Hashtable m_pagesRead;

        /// <summary>
        /// Number of page table levels
        /// </summary>
        private int m_pageTables;

        /// <summary>
        /// Current page table level
        /// </summary>
        private int m_pageIndex;

        /// <summary>
        /// Collected translations
        /// </summary>
        private ArrayList m_translations;
		# endregion
		
		# region the constructor
        public AddrTranslatorController()
		{
			// Both lists are created once and cleared before each call, so references held by
			// callers see them emptied.
			m_gridObjects = new ArrayList();
			m_translationData = new ArrayList();
            m_useSPB = false;
		}
		#endregion

		#region UseSPB property
        /// <summary>
        /// Use SPB ref, when set to true
        /// the SmartProgressBar (SPB) will be used.
        /// When False, direct calls will be used.
        /// </summary>
        public bool UseSPB
        {
            set
            {
                m_useSPB = value;
            }
        }
		#endregion

		#region the GridObjects property
        /// <summary>
        /// Array list of HDTGridObject to be displayed for the results
        /// Used for linear to physical translation
        /// </summary>
        public ArrayList GridObjects
        {
            get { return m_gridObjects; }            
        }
		#endregion

		# region GetPhysicalAddress
        /// <summary>
        /// Tranlate a linear address into its corresponding physical address
        /// Please note that this function will populates the GridObjects property, that can be displayed into a
        /// BindingSource of the GridControl, for a detailed view of the results.
        /// </summary>
        /// <param name="nodeIndex">node unit id.</param>
        /// <param name="coreIndex">core unit id.</param>
        /// <param name="linearAddress">the linear address to be translated.</param>
        /// <param name="errorMsg">if the function succeeds, this parameter is null.</param>
        /// <returns>The physical address.</returns>
        public ulong GetPhysicalAddress(int nodeIndex, int coreIndex, ulong linearAddress, out string errorMsg)
        {
            // clear the results and then execute the method
            m_gridObjects.Clear();
            errorMsg = null;
            // ulong.MaxValue is left as the result if the mode does not set one, so callers should
            // check errorMsg rather than the value.
            ulong resultAdd = ulong.MaxValue;

            Core core = Platform.Current[nodeIndex, coreIndex];
            OpMode opmode = core.OpMode;

            // Trigger the translation depending on what is the current
            // mode.
            opmode.GetPhysicalAddress(linearAddress, out resultAdd, out errorMsg);

            // Show the page tables in grid only if we are in
            // a paged mode and therefore have some page tables. 
            if (opmode.IsPagedMode)
            {
                foreach (PageTable pageTable in opmode.PageTables)
                {
                    m_gridObjects.Add(new PageTableGridObject(new MemoryLocation(core.CoreMask, pageTable)));
                }
            }
            
            return resultAdd;
        }
		#endregion

        #region GetLinearAddresses
        /// <summary>
        /// Tranlate a physical address into its corresponding linear address
        /// Please note that this function will populates the GridObjects property, that can be displayed into a
        /// BindingSource of the GridControl, for a detailed view of the results.
        /// </summary>
        /// <param name="nodeIndex">node unit id.</param>
        /// <param name="coreIndex">the coreUnitId if the translation applies to core.</param>
        /// <param name="physicalAddress">the physical address to be translated.</param>
        /// <returns>List of translation if any.</returns>
        public ArrayList GetLinearAddresses(int nodeIndex, int coreIndex, ulong physicalAddress)
        {
            // clear the results 
            m_translationData.Clear();
            m_gridObjects.Clear();
            m_physicalAddress = physicalAddress;

            m_core = Platform.Current[nodeIndex, coreIndex];
            ArrayList lastLoaded = new ArrayList();

            // Trigger the calculation depending on the current active mode
            m_pageTrans = m_core.OpMode.GetTranslationForPhysToLin();
            // prepare for translation
            m_pageTables = m_pageTrans.PrepareForPhysToLinSearch(m_core, lastLoaded);

            // Zero or fewer tables means nothing can be searched, and an empty list is returned.
            if (m_pageTables > 0)
            {
                // get number of page tables read
                m_pagesRead = new Hashtable();
                m_pageIndex = 1;
                // enumerator to just loaded entries
                m_tableIndex = lastLoaded.GetEnumerator();
                // The first MoveNext is needed before Current can be read. A positive table count
                // is assumed to mean lastLoaded holds at least one TableEntryData; if it is empty,
                // Current throws.
                m_tableIndex.MoveNext();
                // enumerator to entries of first page
                m_dataIndex = ((TableEntryData)m_tableIndex.Current).Entries.GetEnumerator();
                // empty list to collect entries for next level table
                m_newEntries = new ArrayList();
                m_translations = new ArrayList();
                // Both branches drive the same step method until WorkIsDone is set; the progress
                // bar only adds a display and waits until the work finishes.
                if (m_useSPB)
                {
                    // progress bar
                    // create a ProgressBarController
                    ProgessBarController pbc = new ProgessBarController(
                                                new WorkDelegate(GetLinearAddressesDelegate),
                                                (CancelDelegate)null);

                    // StartProgress will start the process, display the progress bar and wait until the process finish.
                    pbc.StartProgress();
                }
                else
                {
                    // int.MaxValue stands in for the total work because the number of steps cannot
                    // be known before the walk ends.
                    ProgressEventArgs args = new ProgressEventArgs(int.MaxValue);
                    // Each call handles one entry or one table switch, so the step count is
                    // unknown up front; the loop stops on WorkIsDone, and i only feeds the
                    // progress value.
                    for (int i = 0; i < int.MaxValue && !args.WorkIsDone; i++)
                    {
                        args.OverallCompletedWork = i;
                        GetLinearAddressesDelegate(args);
                    }
                }

                // translate collected translations
                foreach (TranslationData td in m_translations)
                {
                    // Each translation gets its own grid list for its own result, and the same
                    // objects are also added to the shared GridObjects list so WriteChanges can
                    // reach them.
                    ArrayList gridObjects = new ArrayList();
                    foreach (MemoryLocation pageTable in td.PageTables)
                    {
                        gridObjects.Add(new PageTableGridObject(pageTable));
                    }
                    m_translationData.Add(new TranslationData(td.LinearAddress, gridObjects));
                    m_gridObjects.AddRange(gridObjects);
                }
            }
            return m_translationData;
        }

        /// <summary>
        /// The delegate of the GetLinearAddresses (to be used with SPB).
        /// This deleagte is called by the progressBarController.
        /// </summary>
        /// <param name="e">The ProgressEventArgs</param>
        private void GetLinearAddressesDelegate(ProgressEventArgs e)
        {
            // still process down to the page table level?
            if (m_dataIndex.MoveNext())
            {
                // Tables above the last level only yield further entries to visit; only the last
                // level is checked against the physical address, so m_pageIndex runs from 1 up to
                // m_pageTables.
                if (m_pageIndex < m_pageTables)
                {
                    // collect entries of the next level tables
                    m_newEntries.AddRange(
                        m_pageTrans.GetTableEntries(
                                        m_core,
                                        m_pageIndex,
                                        (EntryData)m_dataIndex.Current,
                                        m_pagesRead)
                                                    );
                }
                else
                {
                    // this is on page level, so check page offsets
                    m_translations.AddRange(
                            m_pageTrans.GetValidEntries(
                                        m_core,
                                        (EntryData)m_dataIndex.Current,
                                        m_physicalAddress,
                                        m_pagesRead)
                                                );
                }
            }
            else
            {
                // at the end of this page, go to next table in page index list
                if (m_tableIndex.MoveNext())
                {
                    // A table switch consumes one step without reading an entry; the next call
                    // starts on the new table's first entry.
                    m_dataIndex = ((TableEntryData)m_tableIndex.Current).Entries.GetEnumerator();
                }
                else
                {
                    // at the end of page list
                    if (m_pageIndex < m_pageTables)
                    {
                        // continue with collected next table entries for next level tables
                        m_tableIndex = m_newEntries.GetEnumerator();
                        // If no next-level entries were collected, there is nothing left to
                        // search and the work ends here.
                        if (!m_tableIndex.MoveNext())
                        {
                            e.WorkIsDone = true;
                            return;
                        }
                        m_dataIndex = ((TableEntryData)m_tableIndex.Current).Entries.GetEnumerator();
                        // A fresh list is needed because m_tableIndex now enumerates the old one,
                        // and adding to a list while enumerating it throws.
                        m_newEntries = new ArrayList();
                        // The set of pages read is reset for each level, so duplicates are only
                        // skipped within one level.
                        m_pagesRead = new Hashtable();
                        // The level is raised only after the whole current level is done, so
                        // levels are searched breadth-first.
                        m_pageIndex++;
                    }
                    else
                    {
                        // we are done when last page index is reached
                        e.WorkIsDone = true;
                    }
                }
            }
        }
        #endregion

        #region WriteChanges
        /// <summary>
        /// Write changes that was made in the grid objects collection.
        /// Typically for Registers and Memory.
        /// </summary>
        public void WriteChanges()
        {
            foreach (HDTGridObject hdtObject in m_gridObjects)
            {
                // Only edited cells are written; unchanged entries never cause a target write.
                if (hdtObject.DataState == VALUE_STATUS.DIRTY)
                {
                    ((MemoryLocation)hdtObject.TargetData).StrValue = hdtObject.Data;
                    ((MemoryLocation)hdtObject.TargetData).WriteTarget();

                    // this reload ensures that new data in DIRTY state gets re-read
                    // so that edit + tab + write sequence does not end up
                    // leaving the data cell in DIRTY state, even after write.
                    hdtObject.ReloadData();
                }
            }
        }
        #endregion
    }
}
