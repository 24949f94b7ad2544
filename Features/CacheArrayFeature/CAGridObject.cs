/*
 * Binds one bit field of a cached entry to an editable hex text box in a grid. The constructor
 * reads the field's inclusive bit range from the entry and shows it in hex, along with a non-zero
 * XOR value and a data state. Edits then flow back through OnDataChanged, which writes the same
 * bit range and marks the field dirty.
 */
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.CacheArrays;
using LANLETRA.HDT.HDTLib;
using System;
using System.Windows.Forms;

namespace LANLETRA.HDT.Features.CacheArrayFeature
{
   internal class CAGridObject
   {
      private HDTGridTextBoxObject m_gridObject;
      private CacheData m_data;
      private int m_startBit;
      private int m_endBit;
      private int m_fieldIndex;

      public CAGridObject(CacheData caData, CacheDisplayField displayField)
      {
         m_data       = caData;
         m_startBit   = displayField.StartBit;
         m_endBit     = displayField.EndBit;
         m_fieldIndex = displayField.FieldIndex;

         ulong val    = caData.Data.GetBits(m_startBit, m_endBit);

         // The mask width counts both end bits, so bits 4..11 give an 8-bit hex mask.
         m_gridObject = new HDTGridTextBoxObject(HDTMaskEdit.GetHexMask(m_endBit - m_startBit + 1));
         m_gridObject.Data = val.ToString("X");
         if (caData.XORData != null)
         {
            ulong xorval = caData.XORData.GetBits(m_startBit, m_endBit);
            // A zero XOR value leaves the grid's XORData unset.
            if (xorval > 0)
               m_gridObject.XORData = xorval.ToString("X");
         }
         //set fields to read-only if writing do not make sense
         if (displayField.Name == "WAY" ||
             displayField.Name == "Index" ||
             displayField.Name == "Bank")
            m_gridObject.DataState = VALUE_STATUS.REFRESHED;
         else
         m_gridObject.DataState = m_data.GetDataState(m_fieldIndex);
            // This subscription runs whichever branch set DataState above.
            m_gridObject.OnDataChanged += new HDTGridObject.DataChangedDelegate(OnDataChanged);
      }

      private void OnDataChanged(HDTGridObject gridObject, EventArgs e)
      {
         // The edited text is parsed as base 16, and Convert.ToUInt64 throws on non-hex text.
         m_data.Data.SetBits( Convert.ToUInt64( m_gridObject.Data, 16), m_startBit, m_endBit);
         m_data.SetDirty( m_fieldIndex);
      }

      public HDTGridTextBoxObject GridObject
      {
         get
         {
            return m_gridObject;
         }
      }
   }
}
