/*
 * Serializable holder for a window's position and size plus an ArrayList of feature forms, which
 * the constructor creates empty.
 */
using System;
using System.Collections;
using System.Xml.Serialization;

namespace LANLETRA.HDT.HDTMain
{
    [Serializable]
    public class FrmMainData
    {
        public ArrayList featureForms;
		
		public int posx = 0;
		public int posy = 0;
		public int height = 0;
		public int width = 0;

        public FrmMainData()
        {
            featureForms = new ArrayList();
        }
    }
}
