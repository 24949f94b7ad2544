namespace LANLETRA.HDT.HDTLib
{
	/// <summary>
	/// Program-wide objects that features reach without a reference to the main window.
	/// </summary>
	public static class HDTGlobals
	{
		static IHDTApplication m_hdtApplication = null;

		/// <summary>
		/// The main window; it sets itself here when it starts.
		/// </summary>
		public static IHDTApplication HDTApplication
		{
			get { return m_hdtApplication; }
			set { m_hdtApplication = value; }
		}
	}
}
