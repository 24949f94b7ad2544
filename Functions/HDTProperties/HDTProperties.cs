using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Reflection;
using System.Xml.Serialization;

namespace LANLETRA.HDT.Functions.HDTProperties
{
	/// <summary>
	/// define the gui type in the property page
	/// </summary>
	public enum GuiType
	{
		TEXTBOX,
		INTEGERTEXTBOX,
		CHECKBOX,
		COMBOBOX,
		COLOREDIT,
	}// end enum

	/// <summary>
	/// define the Property page singleton
	/// </summary>
    public class PropertyPage
    {
        #region Fields
        /// <summary>
        /// The path follows the process working directory at the moment the singleton is built, so
        /// changing the current directory first changes which file is read and later written.
        /// </summary>
        private string m_configFile = System.Environment.CurrentDirectory+ "\\PropertyPage.config";
		// store the configuration file
		private DataSet m_reader = null;
		// store the xml file contents
		private Hashtable m_hash;
		// cache of all the features in the xml file
		private static PropertyPage m_propertyPage = null;
        // the singleton
        #endregion

        #region PropertyPage ctor
        // private because we do not want direct instatiation
		private PropertyPage()
		{
			// A missing or malformed file is only logged, so m_reader may hold an empty DataSet
			// and m_hash may stay null; GetProperties then returns null for every feature.
			try
			{
				m_reader = new DataSet("HDTProperties");
				m_reader.ReadXml(m_configFile);
				m_hash = new Hashtable();
            }
            catch (Exception ex)
            {
                Logger.log.Error(ex.Message);
            }
        }//end PropertyPage ctor
        #endregion

		/// <summary>
		/// represents the event delegate
		/// </summary>
		/// <param name="e">the event argument</param>
		public delegate void PropertyChangedDelegate(PropertyPageArgs e);

        #region OnPropertyChanged event
        // the event itself
		private static PropertyChangedDelegate m_propertyChanged;

		/// <summary>
		/// Handlers are held in a static field, so they stay attached for the life of the process
		/// unless removed.
		/// </summary>
		public static event PropertyChangedDelegate OnPropertyChanged
		{
			add
			{
				m_propertyChanged += value;
			}
			remove
			{
				m_propertyChanged -= value;
			}
		}
		
        #endregion

		#region Properties
        /// <summary>
        /// return the singleton
        /// </summary>
		public static PropertyPage Properties
		{
			get
			{
				// Lazy creation has no locking, so first access from two threads at once can build
				// two instances and read the file twice.
				if (m_propertyPage == null)
				{
					m_propertyPage = new PropertyPage();
				}
				return m_propertyPage;
			}
		}// end Instance
		

		/// <summary>
		/// get the current configuration data
		/// </summary>
		public DataSet CurrentConfig
		{
			get
			{
				return m_reader;
			}
			set
			{
				// Values are copied into the current DataSet before the cache is cleared, so the
				// next GetProperties rebuilds Property objects from the copied rows.
				SetConfigValue(value);
				if (m_hash != null)
				{
					m_hash.Clear();
				}
			}
		}//end CurrentConfig
		#endregion


		#region CurrentConfigSetter
		/// <summary>
		/// Only active features are copied, and only rows whose name matches in both sets; rows
		/// present in savedConfig alone are ignored and rows missing from it keep their current
		/// value.
		/// </summary>
		private void SetConfigValue(DataSet savedConfig)
		{
			// GetFeatures returns null when there is no PropertyPage table, and nothing is copied.
			ArrayList list = GetFeatures();
			if (list == null)
			{
				return;
			}
			foreach (string feature in list)
			{
				DataRow[] updatedRows = GetChildRows(feature,"PropertyPage");
				DataRow[] savedRows = GetChildRows(savedConfig,feature,"PropertyPage");
				if (updatedRows != null && savedRows != null)
				{
					foreach (DataRow updatedRow in updatedRows)
					{
						foreach (DataRow savedRow in savedRows)
						{
							if (updatedRow["name"].ToString() == savedRow["name"].ToString())
							{
								updatedRow["value"] = savedRow["value"];
								break;
							}//end if
						}//end for
					}//end for
				}//end if 
			}//end for
		}
		//end CurrentConfigSetter

		/// <summary>
		/// get the child data rows of the give parent table row
		/// </summary>
		/// <param name="savedConfig">the parent table </param>
		/// <param name="feature">feature name</param>
		/// <param name="tablename">the table name</param>
		/// <returns>an array of data rows</returns>
		private DataRow[] GetChildRows(DataSet savedConfig, string feature, string tablename)
		{
			DataRow[] retval = null;
			// If savedConfig has no table of this name, savedConfigTable is null and the loop
			// throws.
			DataTable savedConfigTable = savedConfig.Tables[tablename];
			// For each relation the last row whose name matches wins, and a later relation
			// overwrites the result of an earlier one, so with several child relations only the
			// last one's rows come back.
			foreach (DataRelation rel in savedConfigTable.ChildRelations)
			{
				foreach (DataRow row in savedConfigTable.Rows)
				{
					if (row["name"].ToString() == feature)
					{
						retval = row.GetChildRows(rel);
					}
				}//end for
			}
			// Null when no row has the feature name or the table has no child relations.
			return retval;
		}
		//end GetChildRows
		#endregion

		#region GetFeatures
		/// <summary>
		/// get a list of features that have active parameter setting to "true"
		/// </summary>
		/// <returns>the active feature names, or null when there is no property page table</returns>
		public ArrayList GetFeatures()
		{
			// create a return variable for storing the active features
			ArrayList retval = new ArrayList();
			// get the table in the current configuration
			DataTable dt = m_reader.Tables["PropertyPage"];
			// no properties?
			if (dt == null)
			{
				// The null here means no table at all, as opposed to an empty list, which means a
				// table with no active rows.
				return null;
			}
			// go through each row in the Page properties table
			foreach (DataRow row in dt.Rows)
			{
				// only add the name to the return variable when active is true
				if (row["active"].ToString() == "true")
				{
					retval.Add(row["name"].ToString());
				}//end if
			}
			// return the active features
			return retval;
		}
		//end GetFeatures
		#endregion
		#region Internal Funcs
		/// <summary>
		/// get the child data rows of the given table with the given parent table
		/// </summary>
		/// <param name="feature">the parent table name</param>
		/// <param name="tablename">the name of the table</param>
		/// <returns>an array of data rows</returns>
		private DataRow[] GetChildRows(string feature, string tablename)
		{
			DataRow[] retval = null;
			// get the table
			DataTable currentConfigTable = m_reader.Tables[tablename];
			// Same lookup as the overload above but against the loaded configuration; the last
			// matching row of the last relation wins.
			foreach (DataRelation rel in currentConfigTable.ChildRelations)
			{
				foreach (DataRow row in currentConfigTable.Rows)
				{
					if (row["name"].ToString() == feature)
					{
						retval = row.GetChildRows(rel);
					}
				}//end for
			}//end for
			return retval;
		}
		//end GetChildRows
		#endregion

		#region  GetProperties
		/// <summary>
		/// get the parameter list of the given feature
		/// </summary>
		/// <param name="feature">the feature name</param>
		/// <returns>the parameter list</returns>
		public ArrayList GetProperties(string feature)
		{
			// when cache does not exist
			if (m_hash == null)
			{
				return null;
			}
			// get the cache if exist
			if (m_hash.ContainsKey(feature))
			{
				// Cached lists are returned as the same objects, so callers that change a Property
				// alter the cache that Save writes back.
				return m_hash[feature] as ArrayList;
			}
			// when get cache does not work, get the child rows
			DataRow[] rows = GetChildRows(feature,"PropertyPage");
			// do not have child rows, means there is nothing in the parameter table
			if (rows == null)
			{
				// This result is not cached, so every call for an unknown feature walks the tables
				// again.
				return null;
			}
			// there are child rows then have to go through each of them to create a table for them
			// create a return variable of type arraylist
			ArrayList retval = new ArrayList();
			foreach (DataRow row in rows)
			{
				// create a property for each child row
				Property property = new Property();
				// A row that fails to parse is logged and skipped, so the returned list can be
				// shorter than the row count and the missing property later reads as not found.
				try
				{
					// extract the items from the child row then fill the property
					property.Name = row["name"].ToString();
					property.Value = row["value"].ToString();
					property.Default = row["default"].ToString();
					// Enum.Parse here is case sensitive, so the GuiType text must match a member
					// name exactly.
					property.GuiType = (GuiType)Enum.Parse(typeof(GuiType),row["GuiType"].ToString());
					// get the items listed in combo box
					if (property.GuiType == GuiType.COMBOBOX)
					{
						// Combo items are the child rows of the row in the "Property" table whose
						// name equals this property's name, not of the feature row.
						DataRow[] items = GetChildRows(property.Name,"Property");
						if (items != null)
						{
							// Index starts at 1 but the indexer setter ignores it and appends, so
							// the first item sits at position 0.
							int index = 1;
							foreach (DataRow var in items)
							{
								property[index++] = var["value"] as string;
							}//end foreach
						}//end if
					}// end if
					// get data from the xml file and store it in the property 
					if (property.GuiType == GuiType.INTEGERTEXTBOX)
					{
						// Only INTEGERTEXTBOX rows need MaxValue and Mask columns; for other types
						// those columns are never read.
						property.MaxValue = row["MaxValue"].ToString();
						property.Mask = row["Mask"].ToString();
					}//end if
					// A missing or non-boolean Enable value throws and drops the whole property.
					property.Enable = bool.Parse(row["Enable"].ToString());
				}// end try
				catch (Exception e)
				{
					property = null;
					Logger.log.Error(e.Message,e);
					continue;
				}//end catch
				// add the property to the return variable
				retval.Add(property);
			}// end for 
			// put the features into the cache along with the features
			m_hash.Add(feature,retval);
			// return to the calling function
			return retval;
		}
		//end GetProperties 
		#endregion

		#region Save
		///<summary>
		/// save all the properties in the cache 
		/// </summary>
		/// <returns>return false when there are no features, otherwise true</returns>
		public bool Save()
		{
			// get the features in the xml file
			ArrayList features = GetFeatures();
			if (features == null)
			{
				return false;
			}
			// go through each feature
			foreach (string feature in features)
			{
				// Features never read through GetProperties have no cache entry and are left
				// untouched in the file.
				if (m_hash[feature] != null)
				{
					// get the child rows of the particular feature in the cache
					ArrayList properties = m_hash[feature] as ArrayList;
					// go through each property in the cache
					foreach (Property var in properties)
					{
						// get the child rows of the property in the config file
						DataRow[] rows = GetChildRows(feature,"PropertyPage");
						// go through each row
						foreach (DataRow row in rows)
						{
							// Columns are read by position, so this assumes name is column 0 and
							// value column 1 in the PropertyPage child table; reordering columns
							// in the file breaks the match.
							if ((string)row[0]==var.Name && (string)row[1]!=var.Value)
							{
								row[1] = var.Value;
								// The event is raised only for values that actually differ, after
								// the row has been updated but before the file is written.
								if (m_propertyChanged != null)
								{
									// pass the event arg to the event delegate
									m_propertyChanged(new PropertyPageArgs(feature,var));
								}
							}// end if
						}// end for
					}// end for
				}//end if
			}// end for

			// save the content into the config file
			m_reader.WriteXml(m_configFile);
			// WriteXml runs even when nothing changed and is not guarded, so an I/O failure
			// propagates to the caller.
			return true;
		}//end Save

        #endregion

		#region GetProperty
		/// <summary>
		/// get the property from the given feature
		/// </summary>
		/// <param name="feature">the feature name</param>
		/// <param name="propertyName">the property name</param>
		/// <returns>return the property, if the property is not found, return null</returns>
		public Property GetProperty(string feature , string propertyName)
		{
			// get the parameter list of the fature
			ArrayList list = Properties.GetProperties(feature);
			if ( list == null )
			{
				return null;
			}
			// go through each property
			foreach (Property var in list)			
			{
				if (var.Name == propertyName)
				{
					return var;
				}
			}
			// if it does not get any, return null
			return null;
		}//end getProperty

		#endregion


		#region Public Func
		/// <summary>
		/// get the string value of the given feature and the parameter name
		/// </summary>
		/// <param name="feature">the feature name</param>
		/// <param name="propertyName">the property/parameter name</param>
		/// <returns>if the property can be found, return its string value, if not found, return empty</returns>
		public static string GetString(string feature , string propertyName)
		{
			// All static accessors go through the singleton, so the first call loads the
			// configuration file.
			return Properties.GetStringValue(feature,propertyName);
		}
			

		/// <summary>
		/// set the string value of the given feature and the given parameter name
		/// </summary>
		/// <param name="feature">the feature name</param>
		/// <param name="propertyName">the property name</param>
		/// <param name="value">the new value of the parameter</param>
		/// <returns>return true when the new value is successfully set, return false if unsuccessful</returns>
		public static bool SetString(string feature , string propertyName , string value)
		{
			return Properties.SetStringValue(feature,propertyName,value);
		}

		/// <summary>
		/// get the uint64 value of the given feature and the parameter name
		/// </summary>
		/// <param name="feature">the feature name</param>
		/// <param name="propertyName">the property name</param>
		/// <returns>the integer value of the property</returns>
		public static UInt64 GetInt(string feature , string propertyName)
		{
			return Properties.GetIntValue(feature,propertyName);
		}


		/// <summary>
		/// set the integer value of the given feature and given parameter name
		/// </summary>
		/// <param name="feature">the feature name</param>
		/// <param name="propertyName">the parameter name</param>
		/// <param name="value">the new value of the parameter</param>
		/// <returns>return true when the value is successfully set , false when not</returns>
		public static bool SetInt( string feature , string propertyName , UInt64 value)
		{
			// Value is stored as upper-case hex without a prefix, e.g. 255 is written as "FF".
			return Properties.SetIntValue(feature,propertyName,value);
		}


		/// <summary>
		/// get the boolean value of the given feature and the parameter name
		/// </summary>
		/// <param name="feature">the feature name</param>
		/// <param name="propertyName">the parameter name</param>
		/// <returns>when the value is true, return true, when the value is false, return false</returns>
		public static bool GetBool(string feature , string propertyName)
		{
			return Properties.GetBoolValue(feature,propertyName);
		}


		/// <summary>
		///  set the boolean value of the given feature and the parameter name
		/// </summary>
		/// <param name="feature">the feature name</param>
		/// <param name="propertyName">the parameter name</param>
		/// <param name="value">the new value of the parameter</param>
		/// <returns>return true when the new value is set, false otherwise</returns>
		public static bool SetBool( string feature , string propertyName , bool value)
		{
			return Properties.SetBoolValue(feature,propertyName,value);
		}

		/// <summary>
		/// get the color value of the given feature and feature name
		/// </summary>
		/// <param name="feature">the feature name</param>
		/// <param name="propertyName">the property name</param>
		/// <returns>the color value in System.Drawing.Color format</returns>
		public static System.Drawing.Color GetColor(string feature , string propertyName)
		{
			return Properties.GetColorValue(feature,propertyName);
		}
		/// <summary>
		/// set the color value of the given feature and property name
		/// </summary>
		/// <param name="feature">the feature name</param>
		/// <param name="propertyName">the property name</param>
		/// <param name="c">the new color value</param>
		/// <returns>return true when the color value is set successfully,otherwise return false</returns>
		public static bool SetColor(string feature , string propertyName , System.Drawing.Color c)
		{
			return Properties.SetColorValue(feature,propertyName,c);
		}

		/// <summary>
		/// get the node number of the given feature and property name
		/// </summary>
		/// <param name="feature">the feature name</param>
		/// <param name="propertyName">the property name</param>
		/// <returns>the valid node number , if the node is > 0 and < the total node number, otherwise return 0</returns>
		public static int GetNode(string feature , string propertyName)
		{
			// uses the GetIntValue function to do all the dirty work
			int retval = (int)Properties.GetIntValue(feature,propertyName);
			// if the node number is not valid, set it to 0
			if (retval < 0 || retval >= PCB.Platform.Current.Count)
			{
				retval = 0;
			}
			return retval;
		}
		/// <summary>
		/// set the node number of the given feature and a given property name
		/// </summary>
		/// <param name="feature">the feature name</param>
		/// <param name="propertyName">the property name</param>
		/// <param name="node">the new node number</param>
		/// <returns>return true when the new value is set successfully, otherwise return false</returns>
		public static bool SetNode(string feature , string propertyName , int node)
		{
			// A negative node cast to UInt64 becomes a very large value; -1 in particular becomes
			// UInt64.MaxValue, which SetIntValue refuses.
			return Properties.SetIntValue(feature,propertyName,(UInt64)node);
		}


		/// <summary>
		/// get the core number fo the given feature and a given property name
		/// </summary>
		/// <param name="feature">the feature name</param>
		/// <param name="propertyName">the property name</param>
		/// <returns>return the valid core number, if the core number is > 0 and < the core count of node 0, otherwise return 0</returns>
		public static int GetCore(string feature , string propertyName)
		{
			// uses the GetIntValue function to do the dirty work
			int retval = (int)Properties.GetIntValue(feature,propertyName);
			// check for the core number validity
			if (retval < 0 || retval >= PCB.Platform.Current[0].Count)
			{
				retval = 0;
			}
			return retval;
		}
		/// <summary>
		/// set the core number of the given feature and the parameter name
		/// </summary>
		/// <param name="feature">the feature name</param>
		/// <param name="propertyName">the parameter name</param>
		/// <param name="core">the new value of the parameter</param>
		/// <returns>return true when the new value is set, otherwise return false</returns>
		public static bool SetCore(string feature , string propertyName , int core)
		{
			return Properties.SetIntValue(feature,propertyName,(UInt64)core);
		}
		#endregion


		#region Internal Func
		/// <summary>
		/// get the string value of the given feature name and the parameter name
		/// </summary>
		/// <param name="feature">the feature name</param>
		/// <param name="propertyName">the parameter name</param>
		/// <returns>return the string value of the parameter</returns>
		private string GetStringValue(string feature , string propertyName)
		{
			// both the feature name and the parameter names are given
			if (feature == string.Empty || propertyName == string.Empty)
			{
				return string.Empty;
			}
			// get the property
			Property p = GetProperty(feature,propertyName);
			// is the property does not exit?
			if (p == null)
			{
				return string.Empty;
			}
			// return the string value of the parameter
			return p.Value;
		}
		//end GetStringValue


		/// <summary>
		/// set the string value of the given feature and the parameter
		/// </summary>
		/// <param name="feature">the feature name</param>
		/// <param name="propertyName">the parameter name</param>
		/// <param name="value">the new value of the parameter</param>
		/// <returns>return true when the new value is set, false if not</returns>
		private bool SetStringValue(string feature , string propertyName , string value)
		{
			// do not have feature name or the parameter name or the value 
			if (feature == string.Empty || propertyName == string.Empty || value == string.Empty)
			{
				return false;
			}
			// get the parameter
			Property p = GetProperty(feature,propertyName);
			// no parameter get
			if (p == null)
			{
				return false;
			}
			// set the parameter value
			p.Value = value;
			// save the parameter
			Properties.Save();
			return true;
		}
		//end SetStringValue


		/// <summary>
		/// get the integer value of the given feature name and the parameter name
		/// </summary>
		/// <param name="feature">the feature name</param>
		/// <param name="propertyName">the parameter name</param>
		/// <returns>the integer value of the parameter</returns>
		private UInt64 GetIntValue(string feature , string propertyName)
		{
			// feature name or the parameter name is not given
			if (feature == string.Empty || propertyName == string.Empty)
			{
				// Two different sentinels come back: 0x7FFFFFFF for missing names or unparsable
				// text and UInt64.MaxValue for a property that was not found. Both are also legal
				// stored values, so callers cannot tell them apart from real data.
				return 0x7FFFFFFF;
			}
			// get the parameter
			Property p = GetProperty(feature,propertyName);
			// no parameter get
			if (p== null)
			{
				return UInt64.MaxValue;
			}
			// check the validity of the value in the parameter
			try
			{
				// The text is always parsed as base 16, so "10" reads as 16. This matches the
				// upper-case hex written by SetIntValue.
				return System.Convert.ToUInt64(p.Value,16);
			}
			catch (Exception e)
			{
				Logger.log.Error(e.Message);
				return 0x7FFFFFFF;
			}
		}
		//end GetIntValue


		/// <summary>
		/// set the integer value of the given feature and the parameter name
		/// </summary>
		/// <param name="feature">the feature name</param>
		/// <param name="propertyName">the parameter name</param>
		/// <param name="value">the new value of the parameter</param>
		/// <returns>return true when the new value is set successfully, false if not</returns>
		private bool SetIntValue(string feature , string propertyName , UInt64 value)
		{
			// check feature validity
			if (feature == string.Empty || propertyName == string.Empty || value == UInt64.MaxValue)
			{
				return false;
			}
			// get the property
			Property p = GetProperty(feature,propertyName);
			// no property get
			if (p == null)
			{
				return false;
			}
			// set the new value of the parameter
			p.Value = value.ToString("X");
			// save
			Properties.Save();
			return true;
		}
		//end SetIntValue


		/// <summary>
		/// get the boolean value of the given feature name and the parameter name
		/// </summary>
		/// <param name="feature">the feature name</param>
		/// <param name="propertyName">the parameter name</param>
		/// <returns>the boolean value of the parameter</returns>
		private bool GetBoolValue(string feature , string propertyName)
		{
			// feature or the parameter name is not given , but still return false because boolean cannot return anything else
			if (feature == string.Empty || propertyName == string.Empty)
			{
				return false;
			}
			// get the parameter
			Property p = GetProperty(feature,propertyName);
			// check to see if we got a parameter
			if (p == null)
			{
				return false;
			}
			// see if the value is of the boolean type
			try
			{
				// bool.Parse accepts "True" or "False" in any case; SetBoolValue writes "True" or
				// "False".
				return bool.Parse(p.Value);
			}
			catch (Exception e)
			{
				Logger.log.Error(e.Message);
				return false;
			}
		}
		//end GetBoolValue


		/// <summary>
		/// set the boolean value of the given feature name and a given parameter name
		/// </summary>
		/// <param name="feature">the feature name</param>
		/// <param name="propertyName">the parameter name</param>
		/// <param name="value">the new value of the parameter</param>
		/// <returns>return true when the new value is set successfully , false if not</returns>
		private bool SetBoolValue(string feature , string propertyName , bool value)
		{
			// the feature name or the parameter name is not given
			if (feature == string.Empty || propertyName == string.Empty)
			{
				return false;
			}
			// get the parameter
			Property p = GetProperty(feature,propertyName);
			// to see if we got the parameter
			if (p == null)
			{
				return false;
			}
			// set the new value of the parameter
			p.Value = value.ToString();
			Properties.Save();
			return true;
		}
		//end SetBoolValue


		/// <summary>
		/// get the color value of the given feature name and a given parameter name
		/// </summary>
		/// <param name="feature">the feature name</param>
		/// <param name="propertyName">the parameter name</param>
		/// <returns>return the color of the parameter if get any, otherwise return empty color</returns>
		private System.Drawing.Color GetColorValue(string feature , string propertyName)
		{
			// no feature name or no parameter name given
			if (feature == string.Empty || propertyName == string.Empty)
			{
				return System.Drawing.Color.Empty;
			}
			// get the parameter
			Property p = GetProperty(feature,propertyName);
			// to see if we get the parameter
			if (p == null)
			{
				return System.Drawing.Color.Empty;
			}
			// create a return variable for returning the color
			System.Drawing.Color retval = System.Drawing.Color.Empty;
			// check to see if the color value of the parameter is valid
			try
			{
				// Text containing a comma goes through the Color type converter (for example "255,
				// 0, 0"); otherwise it is read as a colour name. FromName does not throw on an
				// unknown name and returns a colour whose components are zero.
				if (p.Value.IndexOf(",")!=-1)
				{
					retval = (System.Drawing.Color)TypeDescriptor.GetConverter( typeof(System.Drawing.Color) ).ConvertFromString ( p.Value );
				}
				else
				{
					retval = System.Drawing.Color.FromName(p.Value);
				}//end else
			}
			catch (Exception e)
			{
				Logger.log.Error(e.Message);
				return System.Drawing.Color.Empty;
			}
			// return the color
			return retval;
		}
		//end GetColorValue


		/// <summary>
		/// set the color value of the given feature name and the parameter name
		/// </summary>
		/// <param name="feature">the feature name</param>
		/// <param name="propertyName">the parameter name</param>
		/// <param name="c">the new color value</param>
		/// <returns>return true when the color value is set successfully, otherwise return false</returns>
		private bool SetColorValue(string feature , string propertyName , System.Drawing.Color c)
		{
			// test to see if all the parameters are valid
			if (feature == string.Empty || propertyName == string.Empty || c == System.Drawing.Color.Empty)
			{
				return false;
			}
			// get the color parameter
			Property p = GetProperty(feature,propertyName);
			// to see if it is valid
			if (p == null)
			{
				return false;
			}
			// set the new color value of the parameter
			p.Value = c.IsNamedColor ? c.Name : string.Format("{0}, {1}, {2}, {3}", c.A, c.R, c.G, c.B);
			Properties.Save();
			return true;
		}
		#endregion
	}// end class
	#region Property
	/// <summary>
	/// define the property of the properties
	/// </summary>
	public class Property
	{
		/// <summary>
		/// A plain data holder filled from one configuration row; the values are text and are
		/// parsed by the typed accessors of PropertyPage.
		/// </summary>
		private string m_name;
		private string m_value;
		/// <summary>
		/// m_default and m_Mask are not set in the constructor and stay null until assigned.
		/// </summary>
		private string m_default;
		private GuiType m_guiType;
		private string m_maxValue;
		private ArrayList m_items;
		private string m_Mask;
		private bool m_enable;

		/// <summary>
		/// constructor
		/// </summary>
		public Property()
		{
			m_name = string.Empty;
			m_value =string.Empty ;
			m_guiType = GuiType.TEXTBOX;
			m_maxValue = string.Empty;
			m_items = new ArrayList();
			m_enable = true;
		}
		/// <summary>
		/// get and set the property name
		/// </summary>
		public string Name
		{
			get
			{
				return m_name;
			}
			set
			{
				m_name = value;
			}
		}
		/// <summary>
		/// get and set the property value
		/// </summary>
		public string Value
		{
			get
			{
				return m_value;
			}
			set
			{
				m_value = value;
			}
		}
		/// <summary>
		/// get and set the property default value
		/// </summary>
		public string Default
		{
			get
			{
				return m_default;
			}
			set
			{
				m_default = value;
			}
		}
		/// <summary>
		/// get and set the gui type of the property
		/// </summary>
		public GuiType GuiType
		{
			get
			{
				return m_guiType;
			}
			set
			{
				m_guiType = value;
			}
		}
		/// <summary>
		/// get an item of the combo box list; setting appends the item
		/// </summary>
		public string this[int index]
		{
			get
			{
				// A negative index is not caught here and lets ArrayList throw; an index past the
				// end returns an empty string.
				if (index < m_items.Count)
				{
					return m_items[index] as string;
				}
				return "";
			}
			set
			{
				// The index is ignored and every assignment appends, so assigning twice to the
				// same index adds two items.
				m_items.Add(value);
			}
		}
		/// <summary>
		/// get the collection count(items count)
		/// </summary>
		public int Count
		{
			get
			{
				return m_items.Count;
			}
		}
		/// <summary>
		/// get and set the max value
		/// </summary>
		public string MaxValue
		{
			get
			{
				return m_maxValue;
			}
			set
			{
				m_maxValue = value;
			}
		}
		/// <summary>
		/// get and set the property mask
		/// </summary>
		public string Mask
		{
			get
			{
				return m_Mask;
			}
			set
			{
				m_Mask = value;
			}
		}
		/// <summary>
		/// get and set the property enable mode
		/// </summary>
		public bool Enable
		{
			get
			{
				return m_enable;
			}
			set
			{
				m_enable = value;
			}
		}
	}
	#endregion
	#region PropertyPageArgs class
	/// <summary>
	/// derived from the eventarg, for passing the events
	/// </summary>
	public class PropertyPageArgs : EventArgs
	{
		private Property m_property;
		private string m_feature;

		/// <summary>
		/// constructor
		/// </summary>
		/// <param name="feature">the feature name</param>
		/// <param name="property">the Property</param>
		public PropertyPageArgs(string feature , Property property)
		{
			m_feature = feature;
			m_property = property;
		}//end PropertyPageArgs

		/// <summary>
		/// get a property
		/// </summary>
		public Property Property
		{
			get
			{
				return m_property;
			}
		}
		/// <summary>
		/// get the feature name
		/// </summary>
		public string Feature
		{
			get
			{
				return m_feature;
			}
		}
	}
	#endregion
}// end HDTProperties
#region Engine support
namespace LANLETRA.HDT.Functions
{
	#region FeatureData
	/// <summary>
	/// The root element and namespace must match existing data files, or XmlSerializer will not
	/// read them.
	/// </summary>
	[XmlRootAttribute("CustomizedFeatureData", Namespace="http://www.lanletra.com", IsNullable=false)]
	public class FeatureRoot
	{
		private SelectionFeatureListConfigMembers m_feature;
		[XmlElementAttribute("Feature")]
		public SelectionFeatureListConfigMembers Data
		{
			get
			{
				return m_feature;
			}
			set
			{
				m_feature = value;
			}
		}
	}

	[Serializable]
	public class SelectionFeatureListConfigMembers
	{
		private string m_featureName="";
		private string m_groupName ="";
		private string m_form = "";
		private string m_controller = "";
		/// <summary>
		/// LowKeyRev and HighKeyRev are plain integers with no check here that low is not above
		/// high.
		/// </summary>
		private int m_lowKeyRev = 0;
		private int m_highKeyRev = 0;
		private string m_assembly = "";
		private int m_imageIndex = 0;
		private SelectorType m_selector = SelectorType.NONE_BASE;
		private string m_guid = "";

		[XmlAttributeAttribute("Selector")]
		public SelectorType Selector
		{
			get
			{
				return m_selector;
			}
			set
			{
				m_selector = value;
			}
		}

		[XmlAttributeAttribute("FeatureName")]
		public string FeatureName
		{
			get
			{
				return m_featureName;
			}
			set
			{
				m_featureName = value;
			}
		}

		[XmlAttributeAttribute("GroupName")]
		public string GroupName
		{
			get
			{
				return m_groupName;
			}
			set
			{
				m_groupName = value;
			}
		}

		[XmlAttributeAttribute("Form")]
		public string FormName 
		{
			get
			{
				return m_form;
			}
			set
			{
				m_form = value;
			}
		}

		[XmlAttributeAttribute("Controller")]
		public string ControllerName 
		{
			get
			{
				return m_controller;
			}
			set
			{
				m_controller = value;
			}
		}

		[XmlAttributeAttribute("LowKeyRev")]
		public int LowKeyRevision 
		{
			get
			{
				return m_lowKeyRev;
			}
			set
			{
				m_lowKeyRev = value;
			}
		}

		[XmlAttributeAttribute("HighKeyRev")]
		public int HighKeyRevision 
		{
			get
			{
				return m_highKeyRev;
			}
			set
			{
				m_highKeyRev = value;
			}
		}

		[XmlAttributeAttribute("Assembly")]
		public string Assembly 
		{
			get
			{
				return m_assembly;
			}
			set
			{
				m_assembly = value;
			}
		}
		[XmlAttributeAttribute("ImageIndex")]
		public int ImageIndex 
		{
			get
			{
				return m_imageIndex;
			}
			set
			{
				m_imageIndex = value;
			}
		}

		[XmlAttributeAttribute("Guid")]
		public string Guid
		{
			get
			{
				return m_guid;
			}
			set
			{
				m_guid = value;
			}
		}

	}

	#endregion

	#region ITargetValue
	/// <summary>
	/// enum for REG_ACCESS
	/// </summary>
	public enum ACCESS_RIGHT
	{
		/// <summary>
		/// INVALID and MAX bound the valid range; code that loops over the rights should stop
		/// before MAX.
		/// </summary>
		INVALID = -1,
		READWRITE,
		READONLY,
		WRITEONLY,
		MAX,
	}


	/// <summary>
	/// enum for BUILD_PRIVILEGE
	/// </summary>
	public enum BUILD_PRIVILEGE
	{
		INVALID = -1,
		/// <summary>
		/// The gaps between values leave room for later levels, so ordered comparisons such as
		/// &lt;= NDA depend on the numbers, not on declaration order.
		/// </summary>
		PUBLIC = 10,
		NDA = 30,
		INTERNAL = 50,
		MAX = 75,
	}


	/// <summary>
	/// enum for COMBINED_TYPE
	/// </summary>
	public enum COMBINED_TYPE
	{
		INVALID = -1,
		STANDARD = 0,
		COMPOUND = 1,
		MULTIPLE = 2,
	}


	/// <summary>
	/// enum for REG_DEPENDENT
	/// </summary>
	public enum REG_DEPENDENT
	{
		UNKNOWN,
		PLATFORM_BASED,
		NODE_BASED,
		CORE_BASED,
		MAX,
	}


	/// <summary>
	/// enum for REG_SUBCLASS
	/// </summary>
	public enum REG_SUBCLASS
	{
		SystemSoftwareRegisters =0, 
		MemoryTypingRegisters=1,  
		APICRegisters=2,  
		HiddenRegisters=3,
	}


	/// <summary>
	/// enum for REG_WARNING_CODE
	/// </summary>
	[FlagsAttribute()]
	public enum REG_WARNING_CODE
	{
		/// <summary>
		/// Flags may be combined; ACCESS_OK is zero and so only means no other bit is set.
		/// </summary>
		ACCESS_OK				= 0x00,
		ACCESS_ERROR			= 0x100,
		DBRDY_LOW				= 0x800,
		INVALID_ACCESS_RO		= 0x1000,
		INVALID_ACCESS_WO		= 0x2000,
		UNEQUAL_VALUES			= 0x10000,
	}


	/// <summary>
	/// enum for VALUE_STATUS
	/// </summary>
	public enum VALUE_STATUS
	{
		/// <summary>
		/// Each state has its own bit, though the type is not marked as flags.
		/// </summary>
		INITIAL					= 0x1,		
		REFRESHED				= 0x2,		
		DIRTY					= 0x4,			
		WRITTEN					= 0x8,		
	}

	/// <summary>
	/// enum for REG_CLASS
	/// </summary>
	public enum REG_CLASS
	{
		INVALID = -1,
		GPR = 1,
		SRB = 2,
		MSR = 3,
		MEM = 4,
		IO = 5,
		APIC_LOCAL = 6,
		APIC_IO = 7,
		PCIHeader0 = 8,
		/// <summary>
		/// PCIHeader1 through JTAG take 9 to 13 implicitly, and the Device members resume at 16, so
		/// 14 and 15 are unused; MAX is 20.
		/// </summary>
		PCIHeader1,
		CacheArray,
		DCT_REGISTER,
		VMCB_REGISTER,
		JTAG,
		Device11001022=16,
		Device11011022=17,
		Device11021022=18,
		Device11031022=19,
		MAX,
	}


	/// <summary>
	/// a common interface for all value manipulation modules
	/// </summary>
	public interface ITargetValue
	{
		bool ReadTarget();
		bool WriteTarget();
		bool WriteReadTarget();
		int ValueSizeInBits {get;}
		string StrValue {get;set;}
		UInt64 Value {get;set;}
		ACCESS_RIGHT AccessRight {get;}
		VALUE_STATUS DataState {get;}
		string Name {get;}
		REG_WARNING_CODE WarningCode{get;}
	}

	/// <summary>
	/// interface inherited from ITargetValue. For register and memory cotents with subfields.
	/// </summary>
	public interface ITargetValueWithSubFields : ITargetValue
	{
		/// <summary>
		/// Bit positions are given by start and end indexes; whether the range is inclusive depends
		/// on the implementation.
		/// </summary>
		UInt64 GetBitsValue(int startBit, int endBit);
		UInt64 SetBitsValue(int startBit, int endBit, UInt64 bitsValue);
		ArrayList DisplayableFields {get;}
	}

	#endregion
	#region ISubField
	public interface ISubField : ITargetValue
	{
		int StartBit{get;}
		int EndBit{get;}
		ArrayList FieldValues{get;}
		string GetFieldHexValue( string regHexValue );
		string GetRegisterHexValue( string regHexValue, string fieldHexValue );
		string Description{get;}
	}

	#endregion

	#region SelectionFeatureList support
	/// <summary>
	/// enum for Selector column
	/// </summary>
	public enum SelectorType
	{
		/// <summary>
		/// Numbering differs from REG_DEPENDENT, where PLATFORM_BASED is 1, so converting between
		/// the two enums by casting gives the wrong member.
		/// </summary>
		NONE_BASE=0,
		CORE_BASED,
		NODE_BASED,
		PLATFORM_BASED,
	}
	#endregion

	#region SherlockMetrics support

	public interface ISherlock
	{
		string XORValue{ get;}
	}
	#endregion

	#region LogStates
	public enum LogState
	{
		/// <summary>
		/// Ordered from least to most verbose, so a numeric comparison tells whether a level is
		/// included.
		/// </summary>
		OFF,
		FATAL,
		ERROR,
		WARN,
		INFO,
		DEBUG,
		ALL
	}
	#endregion

}
#endregion
