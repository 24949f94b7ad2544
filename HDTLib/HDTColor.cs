/*
 * Maps value states and grid view states to display colours. Each colour is read from the
 * "General" settings of PropertyPage, and a fixed colour is used when that lookup returns
 * Color.Empty.
 */
using System.Drawing;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.HDTProperties;

namespace LANLETRA.HDT.HDTLib
{
	/// <summary>
	/// Summary description for HDTColor.
	/// </summary>
	public class HDTColor
	{
		public static Color GetTextColor(VALUE_STATUS state)
		{
			Color returnColor = Color.Empty;

			//default to black for any other state
			returnColor = Color.Black;
			// Black is kept for INITIAL and any state other than the three below; for example,
			// DIRTY with no "Changed Color" setting gives red.
			if(state == VALUE_STATUS.REFRESHED)
			{
				returnColor = PropertyPage.GetColor("General", "Refreshed Color");
				if(returnColor == Color.Empty)
				{
					returnColor = Color.Black;
				}
			}
			else if(state == VALUE_STATUS.WRITTEN)
			{
				returnColor = PropertyPage.GetColor("General", "Written Color");
				if(returnColor == Color.Empty)
				{
					returnColor = Color.Blue;
				}
			}
			else if(state == VALUE_STATUS.DIRTY)
			{
				returnColor = PropertyPage.GetColor("General", "Changed Color");
				if(returnColor == Color.Empty)
				{
					returnColor = Color.Red;
				}
			}
			return returnColor;
		}

		public static Color GetErrorColor(bool error)
		{
			Color returnColor = Color.Empty;

			if(error)
			{
				returnColor = PropertyPage.GetColor("General", "Background Error Color");
				if(returnColor == Color.Empty)
				{
					returnColor = Color.Pink;
				}
			}
			else
			{
				// No setting is read for the normal case, so the background is always white.
				returnColor = Color.White;
			}
			return returnColor;
		}

		public static Color GetNotApplicableColor(bool notApplicable)
		{
			Color returnColor = Color.Empty;

			if(notApplicable)
			{
				returnColor = PropertyPage.GetColor("General", "Background Invalid Color");
				if(returnColor == Color.Empty)
				{
					returnColor = Color.Yellow;
				}
			}
			else
			{
				returnColor = Color.White;
			}
			return returnColor;
		}

		/// <summary>
		/// Any view state other than READONLY and NOT_APPLICABLE keeps the white background.
		/// </summary>
		public static Color ViewStateColor(HDTGridState viewState)
		{
			Color retColor = Color.White;
			if(viewState == HDTGridState.READONLY)
			{
				retColor = PropertyPage.GetColor("General", "ReadOnly Color");
				if(retColor == Color.Empty)
				{
					retColor = Color.Aqua;
				}
			}
			else if(viewState == HDTGridState.NOT_APPLICABLE)
			{
				// Reuses the invalid-background lookup, so NOT_APPLICABLE shows "Background
				// Invalid Color" or yellow.
				retColor = GetNotApplicableColor(true);
			}
			return retColor;
		}

		public static Color DifferenceColor
		{
			get
			{
				// Unlike the lookups above, no fallback is applied, so whatever GetColor returns,
				// including Color.Empty, is passed straight through.
				return PropertyPage.GetColor("General", "Difference Color");
			}
		}
	}
}
