using System.Collections;
using System.Drawing.Printing;
using System.IO;
using System.Windows.Forms;
using LANLETRA.HDT.Functions;

namespace LANLETRA.HDT.HDTLib
{
    /// <summary>
    /// interface used by HDT for freatures
    /// </summary>
    public interface IHDTInitialize
    {
        /// <summary>
        /// Called with feature-specific objects to set the form up after it is created.
        /// </summary>
        void InitializeForm(ArrayList objects);
    }

    public interface IHDTSaveable
    {
        /// <summary>
        /// calls form data to save
        /// </summary>
        void SaveForm();

        /// <summary>
        /// asks for a new name before saving
        /// </summary>
        void SaveFormAs();

        /// <summary>
        /// should feature be saved, if asked for save
        /// </summary>
        bool SaveEnabled();

        /// <summary>
        /// Does this module support Save As
        /// </summary>
        bool SaveAsEnabled();

        /// <summary>
        /// clears and loads data to form
        /// </summary>
        void LoadFormData();
    }

    public interface IHDTPrintable
    {
        /// <summary>
        /// returns the PrintDocument
        /// </summary>
        PrintDocument GetPrintDocument();
    }

    public interface IHDTCopyPaste
    {
        void HDTCopy();
        void HDTPaste();
    }

    public interface IHDTFind
    {
        void HDTFind();
    }

    public interface IFeatureForEventsTrigger
    {
        void DisableControls();
    }

    /// <summary>
    /// Implemented by clients of the address translation form, which send extra info and read the
    /// translated physical address.
    /// </summary>
    public interface IAddrTransForm
    {
		/// <summary>
		/// Provide extra info from TranslateAddress Form to this client
		/// property. See TranslateAddress Form for additional details
		/// </summary>
		/// <param name="info"></param>
		void ProvideExtraInfo( string info );
		/// <summary>
		/// Set this property to receive translated physical address
		/// </summary>
        ulong PhysicalAddress { get; }
    }

    /// <summary>
    /// Exposes the cache feature type as a string.
    /// </summary>
    public interface ICacheFeatureType
    {
        string CacheFeatureType { get; }
    } 

    public interface IHDTFeatureController
    {
        HDTFeatureController HDTFeatureController { get; }
    }

    /// <summary>
    /// Called when a feature window is floated or docked.
    /// </summary>
    public interface IHDTDockStateChanged
    {
        void FloatStateChanged(bool isFloating);
    }

    public interface ISaveToText
    {
        void SaveToText(StreamWriter streamWriter );
    }

    public interface ISaveToPerl
    {
        void SaveToPerlWriteAll( StreamWriter streamWriter );
    }

    public interface IPollDBReady
    {
        bool PollDBReady { get; set; }
    }

    /// <summary>
    /// Host application services: creating and finding features and the DB-ready poll and trigger
    /// toggles.
    /// </summary>
    public interface IHDTApplication
    {
        /// <summary>
        /// Creates a feature form by name; objects are passed on for initialization.
        /// </summary>
        Form CreateFeature(string featureName, bool show, ArrayList objects);
        Form CreateFeature(string featureName, bool show);
        ArrayList GetFeatures();
        bool PollDBReadyButtonChecked { get; set; }
        bool TriggerOutOnDBRdyChecked { get; set; }
        FeatureRoot GetFeatureRoot(string featureName);
    }

    public interface IHDTForm
    {
        FormDataObject FormData { get; set; }
    }

    /// <summary>
    /// Marks a feature controller; the main window creates one per feature window and passes it
    /// to the form's constructor.
    /// </summary>
    public interface IHDTController
    {
    }
}
