/*
 * Binds one-bit register fields to Syncfusion grid check-box cells and adds a combo-box cell
 * model. HDTGridCheckBox hands its cells to HDTGridCheckBoxRenderer, which toggles the cell text
 * between "0" and "1" on a click and pushes it into the HDTGridCheckBoxObject kept in the cell's
 * Tag. That object holds the shown bit string and splits a "Name(Description)" name into its two
 * parts. It marks itself DIRTY on each accepted write and carries its description through copying
 * and serialization.
 */
using System;
using System.Windows.Forms;
using System.Runtime.Serialization;
using Syncfusion.Windows.Forms.Grid;
using Syncfusion.Drawing;

using LANLETRA.HDT.Functions;

namespace LANLETRA.HDT.HDTLib
{
	/// <summary>
	/// Check-box cell model whose CreateRenderer routes clicks on its cells through
	/// HDTGridCheckBoxRenderer.OnClickedCheckBox.
	/// </summary>
	public class HDTGridCheckBox : GridCheckBoxCellModel
	{
		protected HDTGridCheckBox(SerializationInfo info, StreamingContext context): base(info, context)
		{ }

		public HDTGridCheckBox(GridModel grid): base(grid)
		{ }

		/// <summary>
		/// Creates the HDTGridCheckBoxRenderer for this cell model.
		/// </summary>
		/// <param name="control"></param>
		/// <returns></returns>
		public override GridCellRendererBase CreateRenderer(GridControlBase control)
		{
			return new HDTGridCheckBoxRenderer(control, this);
		}
	}

	public class HDTGridCheckBoxRenderer : GridCheckBoxCellRenderer
	{ 
		public HDTGridCheckBoxRenderer(GridControlBase grid, GridCellModelBase cellModel):base(grid, cellModel)
		{ }

		protected override void OnClickedCheckBox()
		{
			// Read Write Support for RWAB 
			GridCurrentCell curCell = Grid.CurrentCell;
			GridStyleInfo style = Grid.Model[curCell.RowIndex, curCell.ColIndex];

			// Only a cell whose model is HDTGridCheckBox and whose Tag is an HDTGridCheckBoxObject
			// gets this toggle; other cells fall back to the grid's own handling. For a read-only
			// object the click has no effect, since the base handler is not called either.
			if(style.CellModel is HDTGridCheckBox && style.Tag is HDTGridCheckBoxObject)
			{
				if ((style.Tag as HDTGridCheckBoxObject).AccessPriv != ACCESS_RIGHT.READONLY)
				{
					// An empty cell counts as "0", so its first click gives "1"; any text other
					// than "0" toggles to "0".
					if(style.Text.Equals(""))
						style.Text = "0";

					if(style.Text.Equals("0"))
						style.Text = "1";
					else 
						style.Text = "0";

					(style.Tag as HDTGridCheckBoxObject).Data = style.Text;
				}
			}
			else
				base.OnClickedCheckBox();
		}
	}

	[Serializable]
	public class HDTGridCheckBoxObject : HDTGridObject, ISerializable
	{
		private string m_targetDescription = "";

		public HDTGridCheckBoxObject(ITargetValue regField):base(regField)
		{		
			// Only one-bit fields are bound. For wider fields, or none, m_targetData is cleared,
			// so Data cannot be used on such an object.
			if(regField == null || regField.ValueSizeInBits != 1)
			{
				m_targetData = null;
				return;
			}

			// A non-empty sub-field description takes priority, and the name is then left unsplit.
			if(regField is ISubField && (regField as ISubField).Description != null && (regField as ISubField).Description.Length > 0)
			{
				m_targetDescription = (regField as ISubField).Description;
				return;
			}

			// Break out Name / Description combination strings finely
			if(m_targetName.IndexOf('(', 0) > 0 && m_targetName.IndexOf(')', 0) > m_targetName.IndexOf('(', 0) + 1)
				m_targetDescription = m_targetName.Substring(m_targetName.IndexOf('(', 0) + 1, m_targetName.IndexOf(')', 0) - m_targetName.IndexOf('(', 0) - 1);

			// Must run after the description line above, since both read the same parentheses in
			// m_targetName; "EN(Enable)" gives description "Enable" and name "EN", while "EN()" or
			// "(X)" stay whole.
			if(m_targetName.IndexOf('(', 0) > 0 && m_targetName.IndexOf(')', 0) > m_targetName.IndexOf('(', 0) + 1)
				m_targetName = m_targetName.Substring(0, m_targetName.IndexOf('(', 0));
		}

		public HDTGridCheckBoxObject(ITargetValue regField, HDTGridTextBoxObject registerDisplay) : base(regField)
		{
			// The related display is added before the size check, so it is kept even when the
			// field is not one bit wide.
			m_relatedGridObjects.Add(registerDisplay);

			if(regField.ValueSizeInBits != 1)
			{
				m_targetData = null;
				return;
			}
			m_targetName = regField.Name;

			if( regField is ISubField )
			{
				m_targetDescription  = (regField as ISubField).Description;
				if(m_targetDescription == null) m_targetDescription = "";
			}

			// Break out Name / Description combination strings finely
			if(m_targetName.IndexOf('(', 0) > 0 && m_targetName.IndexOf(')', 0) > m_targetName.IndexOf('(', 0) + 1)
				m_targetDescription = m_targetName.Substring(m_targetName.IndexOf('(', 0) + 1, m_targetName.IndexOf(')', 0) - m_targetName.IndexOf('(', 0) - 1);

			// Unlike the first constructor, a parenthesized description here overrides the
			// sub-field description.
			if(m_targetName.IndexOf('(', 0) > 0 && m_targetName.IndexOf(')', 0) > m_targetName.IndexOf('(', 0) + 1)
				m_targetName = m_targetName.Substring(0, m_targetName.IndexOf('(', 0));
		}

		/// <summary>
		/// Copy Command for Servicable Classes
		/// </summary>
		///  <returns> A new copy of the same class / data. </returns>
		public override HDTGridObject Copy()
		{
			// The copy is built through the one-argument constructor, which may derive a different
			// description, so the source description is assigned after the base Copy.
			HDTGridCheckBoxObject temp = new HDTGridCheckBoxObject(m_targetData);
			Copy(temp);
			temp.m_targetDescription = m_targetDescription;
			return temp;
		}

		#region Property Get /  Set
		public override string Data
		{
			get
			{
				return m_viewData;
			}
			set
			{
				// AccessRights allowed? (RAB/RBA?)
				if(m_targetData.AccessRight == ACCESS_RIGHT.READONLY)
					return;

				// Only "0" or "1" is stored; any other value is logged and the previous view value
				// stays, yet the object is still marked DIRTY and refreshed below.
				if(value.Equals("0") || value.Equals("1"))
					this.m_viewData = value;
				else
					Logger.log.Error("Attempting to set a value of " + value + " to a bit value");


				DataState = VALUE_STATUS.DIRTY;
				DataChanged();
				RefreshView();
			}
		}

		public override HDTGridObject FieldData
		{
			set
			{
				// Only sub-field targets take field data: the source's Data goes through
				// GetFieldHexValue and its DataState is taken over; other targets ignore the
				// assignment.
				if(m_targetData is ISubField)
				{
					this.m_viewData = (m_targetData as ISubField).GetFieldHexValue(value.Data);
					this.DataState = value.DataState; 
				
					RefreshView();
				}
			}
		}

		public string Description
		{
			get
			{
				return m_targetDescription;
			}
			set
			{
				m_targetDescription = value;
			}
		}
		#endregion


		#region Serialization methods
		/// <summary>
		/// Deserialize
		/// </summary>
		public HDTGridCheckBoxObject(SerializationInfo info, StreamingContext context) : base(info,context)
		{
			// Reads the key that GetObjectData writes; both names must stay identical.
			m_targetDescription = (string)info.GetValue("HDTGridCheckBoxObject_targetDescription", typeof(string));
		}

		/// <summary>
		/// Serialize
		/// </summary>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("HDTGridCheckBoxObject_targetDescription", m_targetDescription);
		}

		#endregion
	}

	/// <summary>
	/// Combo-box cell model whose cells are drawn and edited by HDTGridComboBoxRenderer.
	/// </summary>
	public class HDTGridComboBox : GridComboBoxCellModel
	{
		protected HDTGridComboBox(SerializationInfo info, StreamingContext context): base(info, context)
		{ }

		public HDTGridComboBox(GridModel grid): base(grid)
		{ }

		/// <summary>
		/// Creates the HDTGridComboBoxRenderer for this cell model.
		/// </summary>
		/// <param name="control"></param>
		/// <returns></returns>
		public override GridCellRendererBase CreateRenderer(GridControlBase control)
		{
			return new HDTGridComboBoxRenderer(control, this);
		}
	}
}
