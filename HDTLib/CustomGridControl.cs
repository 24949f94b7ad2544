/*
 * Syncfusion grid cell type whose drop-down shows a whole grid control. The model holds one
 * embedded grid, created on first use unless one is assigned, and creates the renderer. The
 * renderer places that grid inside the drop-down container.
 */
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.Runtime.Serialization;
using Syncfusion.Windows.Forms.Grid;
using Syncfusion.Windows.Forms;

namespace LANLETRA.HDT.HDTLib
{
    public class DropDownGridCellModel : GridDropDownGridCellModel
    {
        public DropDownGridCellModel(GridModel grid) : base(grid)
        { }

        /// <summary>
        /// Deserialization constructor, passed through to the base cell model.
        /// </summary>
        protected DropDownGridCellModel(SerializationInfo info, StreamingContext context) : base(info, context)
        { }

        private GridControlBase _embbeddedGrid = null;
        public GridControlBase EmbeddedGrid
        {
            get
            {
                if (_embbeddedGrid == null)
                {
                    _embbeddedGrid = new GridControlBaseImp();
                }
                return _embbeddedGrid;
            }
            set
            {
                _embbeddedGrid = value;
            }
        }

        public override GridCellRendererBase CreateRenderer(GridControlBase control)
        {
            return new DropDownGridCellRenderer(control, this);
        }
    }

    public class DropDownGridCellRenderer : GridDropDownGridCellRenderer
    {
        private GridControlBase grid;
        public DropDownGridCellRenderer(GridControlBase grid, GridCellModelBase cellModel) : base(grid, cellModel)
        {
            // The cell shows no editable text; a combo-box style button opens the drop-down.
            DisableTextBox = true;
            DropDownButton = new GridCellComboBoxButton(this);
            this.grid = null;
        }

        protected override void OnInitialize(int rowIndex, int colIndex)
        {
            // Every cell using this model shares the same embedded grid instance.
            grid = ((DropDownGridCellModel)Model).EmbeddedGrid;
            grid.Dock = DockStyle.Fill;
            base.OnInitialize(rowIndex, colIndex);
        }

        protected override void InitializeDropDownContainer()
        {
            base.InitializeDropDownContainer();
            DropDownContainer.IgnoreDialogKey = true;
        }

        /// <summary>
        /// Hands over the grid taken in OnInitialize, so OnInitialize must have run before this.
        /// </summary>
        protected override Control CreateInnerControl(out GridControlBase grid)
        {
            grid = this.grid;
            grid.Dock = DockStyle.Fill;
            grid.CausesValidation = false;
            return grid;
        }
    }
}
