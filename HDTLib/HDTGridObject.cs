/*
 * Wraps target values, such as registers and register sub-fields, as grid objects. Each one holds
 * an uppercased text view, a state (initial, dirty or refreshed) and a list of related grid
 * objects, and the static routines read, write, script or save whole sets of them indexed by node
 * and core. An edit through Data or ChangeData marks the object dirty and calls DataChanged.
 * DataChanged pushes the object into each related object's FieldData setter, where a register view
 * merges a sub-field's value into its hex text and a sub-field view extracts its bits from the
 * register text, and then raises OnDataChanged. Reads and writes go to the target first, and
 * ReloadData then copies the target's text, state and XOR value back and asks the attached grid
 * control to repaint. Serialization keeps only the view text, state, name and access right.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.Serialization;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.Functions.PCB;
using log4net;

namespace LANLETRA.HDT.HDTLib
{
  /// <summary>
  /// Subclasses supply Copy and Data. Because the class implements ISerializable, only the values
  /// written in GetObjectData survive, and the target, relations, grid and indices come back empty.
  /// </summary>
  [Serializable]
  public abstract class HDTGridObject : ISerializable
  {
    public delegate void DataChangedDelegate( HDTGridObject gridObject, EventArgs e );

    /// <summary>
    /// When false, the DataState getter reports REFRESHED whatever is stored, so IsDirty, IsInitial
    /// and every state-filtered write routine treat the object as unchanged.
    /// </summary>
    bool m_showStateInfo;
    /// <summary>
    /// Filled by ReloadData with the target's StrValue in upper case, and overwritten by edits.
    /// </summary>
    protected string m_viewData;
    /// <summary>
    /// May be null (mask constructor), in which case ReloadData, ReadTarget and the write methods
    /// do nothing.
    /// </summary>
    protected ITargetValue m_targetData;
    VALUE_STATUS m_viewState;
    protected string m_targetName;
    ACCESS_RIGHT m_accessPriv;
    /// <summary>
    /// Objects notified through FieldData by DataChanged: the sub-field views of a register view,
    /// or the register view a field view belongs to.
    /// </summary>
    protected ArrayList m_relatedGridObjects;
    /// <summary>
    /// Copied from the target only when it implements ISherlock; otherwise it keeps its previous
    /// value, which starts as null.
    /// </summary>
    string m_xorData;

    /// <summary>
    /// Not serialized, so a deserialized object reports row and column 0 until they are set again.
    /// </summary>
    [NonSerialized()]
    int m_rowIndex;
    [NonSerialized()]
    int m_colIndex;

    /// <summary>
    /// Null means RefreshView does nothing.
    /// </summary>
    [NonSerialized()]
    HDTGridControl m_gridControl;


    /// <summary>
    /// Events
    /// </summary>
    [field: NonSerialized()]
    public event DataChangedDelegate OnDataChanged;


    /// <summary>
    /// Constructors
    /// </summary>
    public HDTGridObject( ITargetValue targetData )
    {
      // Name and access right are taken from the target, so with a null target they stay "" and
      // INVALID. Every object starts in the INITIAL state.
      m_showStateInfo = true;
      m_viewData = "";
      m_targetName = "";
      m_accessPriv = ACCESS_RIGHT.INVALID;
      m_targetData = targetData;
      if ( m_targetData != null )
      {
        m_targetName = targetData.Name;
        m_accessPriv = targetData.AccessRight;
      }
      m_viewState = VALUE_STATUS.INITIAL;
      m_gridControl = null;
      m_xorData = null;
      m_relatedGridObjects = new ArrayList();
    }

    /// <summary>
    /// Copies only the view text, state and display flag. The target, name, access, relations and
    /// grid are left to the subclass constructor that created gridObject.
    /// </summary>
    protected void Copy( HDTGridObject gridObject )
    {
      gridObject.m_showStateInfo = m_showStateInfo;
      gridObject.m_viewData = m_viewData;
      gridObject.m_viewState = m_viewState;
    }

    public abstract HDTGridObject Copy();


    /// <summary>
    /// Behaviors
    /// </summary>
    public int RowIndex
    {
      get { return m_rowIndex; }
      set { m_rowIndex =  value; }
    }

    public int ColIndex
    {
      get { return m_colIndex; }
      set { m_colIndex = value; }
    }

    public HDTGridControl Grid
    {
      get { return m_gridControl; }
      set { m_gridControl = value; }
    }

    public ITargetValue TargetData
    {
      get { return m_targetData; }
    }

    public virtual string Name
    {
      get { return m_targetName; }
      set { m_targetName = value; }
    }

    public ACCESS_RIGHT AccessPriv
    {
      get { return m_accessPriv; }
      set { m_accessPriv = value; }
    }

    /// <summary>
    /// Objects without a target always report ACCESS_OK.
    /// </summary>
    internal REG_WARNING_CODE WarningCode
    {
      get 
      {
        if ( m_targetData != null )
          return m_targetData.WarningCode;
        return REG_WARNING_CODE.ACCESS_OK;
      }
    }

    public bool ShowStateInfo
    {
      set { m_showStateInfo = value; }
    }

    public virtual VALUE_STATUS DataState
    {
      get 
      {
        if ( m_showStateInfo == false )
          return VALUE_STATUS.REFRESHED;
        return m_viewState; 
      }
      set
      {
        m_viewState = value;
      }
    }

    public abstract string Data 
    {
      get;
      set;
    }
   
    /// <summary>
    /// Related objects are updated before the event fires, so handlers see their new text. A
    /// register view's FieldData can forward to further sub-fields, so one edit may update several
    /// objects.
    /// </summary>
    public void DataChanged()
    {
      foreach( HDTGridObject gridObject in m_relatedGridObjects )
        gridObject.FieldData = this;

      if ( OnDataChanged != null )
        OnDataChanged( this, new EventArgs() );
    }

    public void RefreshView()
    {
      if ( m_gridControl != null )
        m_gridControl.RefreshHDTGridObject( this );
    }

    /// <summary>
    /// Assigning through DataState replaces the stored state with the target's, so a dirty object
    /// takes whatever state the target reports after a read or write. Related objects and event
    /// handlers are notified before the repaint.
    /// </summary>
    public void ReloadData()
    {
      if ( m_targetData != null )
      {
        m_viewData = m_targetData.StrValue.ToUpper();
        DataState = m_targetData.DataState;
        if ( m_targetData is ISherlock )
        {
          m_xorData = ((ISherlock)m_targetData).XORValue;
        }
        DataChanged();
        RefreshView();
      }
    }

    public virtual string XORData
    {
      get { return m_xorData; }
      set { m_xorData = value; }
    }

    public ArrayList RelatedObjects
    {
      get { return m_relatedGridObjects; }
    }

    /// <summary>
    /// A write-only hook that is empty here. HDTGridTextBoxObject overrides it to merge or extract
    /// sub-field values.
    /// </summary>
    public virtual HDTGridObject FieldData
    {
      set { ; }
    }


    #region Serialization
    /// <summary>
    /// Serialization
    /// </summary>
    public HDTGridObject( SerializationInfo info, StreamingContext context )
    {
      // deserialize for HDTGridObject
      m_viewData = (String) info.GetValue( "HDTGridObject_viewData", typeof( System.String ) );
      // Relations are not serialized, so the list starts empty. m_showStateInfo is not restored
      // and stays false, so DataState reads REFRESHED until ShowStateInfo is set to true.
      m_relatedGridObjects = new ArrayList();
      m_viewState = (VALUE_STATUS) info.GetValue( "HDTGridObject_viewState", typeof( VALUE_STATUS ) );
      m_targetName = (String) info.GetValue( "HDTGridObject_targetName", typeof( System.String ) );
      m_accessPriv = (ACCESS_RIGHT) info.GetValue( "HDTGridObject_accessPriv", typeof (ACCESS_RIGHT) );
    }

    // Implements the GetObjectData function of the ISerializable interface.
    public virtual void GetObjectData( SerializationInfo info, StreamingContext context )
    {
      // serialize for HDTGridObject
      info.AddValue( "HDTGridObject_viewData", m_viewData );
      // These keys must match the ones read by the deserialization constructor. Lookups are by
      // name, so the order of the AddValue calls does not matter.
      info.AddValue( "HDTGridObject_viewState", m_viewState );
      info.AddValue( "HDTGridObject_targetName", m_targetName );
      info.AddValue( "HDTGridObject_accessPriv", m_accessPriv );
    }
    #endregion


    /// <summary>
    /// HRS Batch Functions
    /// </summary>
    public static void Read( ArrayList arraysOfGridObjects, int node, int core )
    {
      // read each grid data
      foreach( HDTGridObject[][][] gridObjects in arraysOfGridObjects )
      {
        // Each ArrayList element is a jagged [node][core][object] array. Null elements are
        // skipped, but the [node][core] slice of a non-null element must exist and be non-null.
        if ( gridObjects != null )
        {
          // Reads one object at a time, and each ReadTarget is followed by its own ReloadData.
          foreach( Object gridObject in gridObjects[ node ][ core ] )
            if ( gridObject is HDTGridTextBoxObject )
              ((HDTGridTextBoxObject)gridObject).ReadTarget();
        }
      }
    }

    public static void BatchRead( ArrayList arraysOfGridObjects, int node, int core, bool slave )
    {
      // Gathers the text-box objects of the node/core slice from every array, so that a single
      // Register.BatchRead covers them all.
      ArrayList batchGridObjects = new ArrayList();

      // read each grid data
      foreach( HDTGridObject[][][] gridObjects in arraysOfGridObjects )
      {
        if ( gridObjects != null )
        {
          foreach( Object gridObject in gridObjects[ node ][ core ] )
            if ( gridObject is HDTGridTextBoxObject )
              batchGridObjects.Add( gridObject );
        }
      }

      // ToArray with this type builds an array of HDTGridTextBoxObject, and array covariance lets
      // it pass as an HDTGridObject array.
      HDTGridObject.BatchRead( (HDTGridObject[]) (HDTGridTextBoxObject[]) batchGridObjects.ToArray( typeof(HDTGridTextBoxObject) ), slave );
    }

    public static void BatchRead( HDTGridObject[] gridObjects, bool slave )
    {
      // Targets of text-box objects are collected for the batch, while every object in the array
      // is reloaded afterwards.
      ArrayList batchRegisters = new ArrayList();
      
      // reading batch options
      foreach( HDTGridObject gridObject in gridObjects )
        if ( gridObject is HDTGridTextBoxObject )
          batchRegisters.Add( ((HDTGridTextBoxObject)gridObject).TargetData );
      // The reload loop runs after the batch, so each object copies what the batch left in its
      // target.
      Register.BatchRead( batchRegisters );
      
      // update data for each grid
      foreach( HDTGridObject gridObject in gridObjects )
        gridObject.ReloadData();
    }


    public static void BatchWriteChanges( ArrayList arraysOfGridObjects, int node, int core, bool slave )
    {
      // Collects text-box objects the same way as BatchRead before the dirty filter is applied.
      ArrayList batchGridObjects = new ArrayList();

      // read each grid data into batch
      foreach( HDTGridObject[][][] gridObjects in arraysOfGridObjects )
      {
        if ( gridObjects != null )
        {
          foreach( Object gridObject in gridObjects[ node ][ core ] )
            if ( gridObject is HDTGridTextBoxObject )
              batchGridObjects.Add( gridObject );
        }
      }

      // write change options
      HDTGridObject.BatchWriteChanges( (HDTGridTextBoxObject[]) batchGridObjects.ToArray( typeof(HDTGridTextBoxObject) ), slave );
    }

    public static void BatchWriteChanges( HDTGridTextBoxObject[] gridObjects, bool slave )
    {
      ArrayList batchRegisters = new ArrayList();
      
      // reading batch options
      Register register;
      // Only dirty objects whose target is a Register are written, and the view text is copied
      // into the register's StrValue first. Objects with ShowStateInfo off never read as dirty and
      // are never written.
      foreach( HDTGridObject gridObject in gridObjects )
        if ( gridObject is HDTGridTextBoxObject && ((HDTGridTextBoxObject)gridObject).DataState == VALUE_STATUS.DIRTY && (((HDTGridTextBoxObject)gridObject).TargetData is Register) )
        {
          register = (Register)gridObject.TargetData;
          register.StrValue = gridObject.Data;
          batchRegisters.Add( register );
        }

      // Every object in the array is reloaded after the batch, which replaces each state with the
      // one its target reports.
      Register.BatchWrite( batchRegisters );
      
      // update data for each grid
      foreach( HDTGridObject gridObject in gridObjects )
        gridObject.ReloadData();
    }
 

    public static void BatchWriteAll( HDTGridTextBoxObject[] gridObjects, bool slave )
    {
      ArrayList batchRegisters = new ArrayList();
      
      // reading batch options
      Register register;
      // Writes each text-box object with a Register target regardless of its state.
      foreach( HDTGridObject gridObject in gridObjects )
        if ( gridObject is HDTGridTextBoxObject && (((HDTGridTextBoxObject)gridObject).TargetData is Register) )
        {
          register = (Register)gridObject.TargetData;
          register.StrValue = gridObject.Data;
          batchRegisters.Add( register );
        }

      Register.BatchWrite( batchRegisters );
      
      // update data for each grid
      foreach( HDTGridObject gridObject in gridObjects )
        gridObject.ReloadData();
    }
 

    public static void WriteChanges( ArrayList arraysOfGridObjects, int node, int core )
    {
      // write each grid data
      foreach( HDTGridObject[][][] gridObjects in arraysOfGridObjects )
      {
        if ( gridObjects != null )
        {
          // Each dirty text-box object is written and read back on its own through
          // WriteReadTarget. The type test also skips null entries.
          foreach( Object gridObject in gridObjects[ node ][ core ] )
            if ( gridObject is HDTGridTextBoxObject && ((HDTGridTextBoxObject)gridObject).DataState == VALUE_STATUS.DIRTY )
              ((HDTGridTextBoxObject)gridObject).WriteReadTarget();
        }
      }
    }


    public static void WriteAll( ArrayList arraysOfGridObjects, int node, int core )
    {
      // write each grid data
      foreach( HDTGridObject[][][] gridObjects in arraysOfGridObjects )
      {
        if ( gridObjects != null )
        {
          // Both dirty and refreshed objects are written; only objects still in the INITIAL state
          // are skipped.
          foreach( HDTGridObject gridObject in gridObjects[ node ][ core ] )
            if ( gridObject is HDTGridTextBoxObject && (((HDTGridTextBoxObject)gridObject).DataState != VALUE_STATUS.INITIAL) )
              ((HDTGridTextBoxObject)gridObject).WriteReadTarget();
        }
      }
    }


    public static void WriteChangesToAllCores( ArrayList arraysOfGridObjects, int node, int core )
    {
      int i, j;

      // write changes to other cores
      for ( i = 0; i < Platform.Current[ node ].Count; i++ )
      {
        // Example: with core 1 on a node of four cores, cores 0, 2 and 3 receive core 1's dirty
        // values.
        if ( i != core )
        {
          foreach( HDTGridObject[][][] gridObjects in arraysOfGridObjects )
          {
            // Destination slices that are null are skipped. Objects are paired by position j, so
            // the source slice must be at least as long as the destination slice and its entries
            // must be text-box objects.
            if ( gridObjects != null && gridObjects[ node ][ i ] != null )
            {
              for ( j = 0; j < gridObjects[ node ][ i ].Length; j++ )
              {
                // The test reads the source object's state. The Data setter marks the destination
                // dirty, or leaves it unchanged if it is read-only, before WriteReadTarget writes
                // it.
                if ( gridObjects[ node ][ i ][ j ] is HDTGridTextBoxObject && ((HDTGridTextBoxObject)gridObjects[ node ][ core ][ j ]).DataState == VALUE_STATUS.DIRTY )
                {
                  ((HDTGridTextBoxObject)gridObjects[ node ][ i ][ j ]).Data = ((HDTGridTextBoxObject)gridObjects[ node ][ core ][ j ]).Data;
                  ((HDTGridTextBoxObject)gridObjects[ node ][ i ][ j ]).WriteReadTarget();
                }
              }
            }
          }
        }
      }

      // The source core is written last. If it were written first, ReloadData would replace its
      // DIRTY states with the targets' states before the copy loop tested them.
      HDTGridObject.WriteChanges( arraysOfGridObjects, node, core );
    }

    public static void WriteToAllCores( ArrayList arraysOfGridObjects, int node, int core )
    {
      int i, j;

      // write changes to other cores
      for ( i = 0; i < Platform.Current[ node ].Count; i++ )
      {
        if ( i != core )
        {
          foreach( HDTGridObject[][][] gridObjects in arraysOfGridObjects )
          {
            if ( gridObjects != null && gridObjects[ node ][ i ] != null )
            {
              for ( j = 0; j < gridObjects[ node ][ i ].Length; j++ )
              {
                // Any source object that is not INITIAL is copied, so refreshed values are
                // propagated as well as edits.
                if ( gridObjects[ node ][ i ][ j ] is HDTGridTextBoxObject && ((HDTGridTextBoxObject)gridObjects[ node ][ core ][ j ]).DataState != VALUE_STATUS.INITIAL )
                {
                  ((HDTGridTextBoxObject)gridObjects[ node ][ i ][ j ]).Data = ((HDTGridTextBoxObject)gridObjects[ node ][ core ][ j ]).Data;
                  ((HDTGridTextBoxObject)gridObjects[ node ][ i ][ j ]).WriteReadTarget();
                }
              }
            }
          }
        }
      }

      // Done after the copy loop for the same reason as in WriteChangesToAllCores.
      HDTGridObject.WriteAll( arraysOfGridObjects, node, core );
    }

    public static void WriteChangesToAllNodesCores( ArrayList arraysOfGridObjects, int node, int core )
    {
      int i, j, k;

      // write changes to other cores
      for ( i = 0; i < Platform.Current.Count; i++ )
      {
        // Visits every core of every node in Platform.Current and skips only the source node/core
        // pair.
        for ( j = 0; j < Platform.Current[ i ].Count; j++ )
        {
          if ( i != node || j != core )
          {
            foreach( HDTGridObject[][][] gridObjects in arraysOfGridObjects )
            {
              // The destination core index must be inside that node's array and the destination
              // slice must be non-null. The source slice is checked too.
              if ( gridObjects != null && gridObjects[ node ][ core ] != null && j < gridObjects[ i ].Length && gridObjects[ i ][ j ] != null )
              {
                // Slices of equal length are paired by position.
                if ( gridObjects[ node ][ core ].Length == gridObjects[ i ][ j ].Length )
                {
                  for ( k = 0; k < gridObjects[ node ][ core ].Length; k++ )
                  {
                    if ( gridObjects[ i ][ j ][ k ] is HDTGridTextBoxObject && ((HDTGridTextBoxObject)gridObjects[ node ][ core ][ k ]).DataState == VALUE_STATUS.DIRTY )
                    {
                      ((HDTGridTextBoxObject)gridObjects[ i ][ j ][ k ]).Data = ((HDTGridTextBoxObject)gridObjects[ node ][ core ][ k ]).Data;
                      ((HDTGridTextBoxObject)gridObjects[ i ][ j ][ k ]).WriteReadTarget();
                    }
                  }
                }
                else
                {
                  // matching - registers and fields may be differnt
                  for ( int m = 0; m < gridObjects[ node ][ core ].Length; m++ )
                  {
                    // Slices of different lengths are paired by register ID, so every source
                    // object is compared with every destination object. For example, 3 source and
                    // 5 destination objects give 15 comparisons, and objects without a Register
                    // target never match.
                    for ( int n = 0; n < gridObjects[ i ][ j ].Length; n++ )
                    {
                      // Both matched objects are cast to HDTGridTextBoxObject, so register-backed
                      // entries in these slices must be of that type.
                      if ( gridObjects[ node ][ core ][ m ].TargetData is Register && gridObjects[ i ][ j ][ n ].TargetData is Register &&
                           ((Register)gridObjects[ node ][ core ][ m ].TargetData).ID == ((Register)gridObjects[ i ][ j ][ n ].TargetData).ID &&
                           ( ((HDTGridTextBoxObject)gridObjects[ node ][ core ][ m ]).DataState == VALUE_STATUS.DIRTY ) )
                      {
                        ((HDTGridTextBoxObject)gridObjects[ i ][ j ][ n ]).Data = ((HDTGridTextBoxObject)gridObjects[ node ][ core ][ m ]).Data;
                        ((HDTGridTextBoxObject)gridObjects[ i ][ j ][ n ]).WriteReadTarget();
                      }
                    }
                  }
                }
              }
            }
          }
        }
      }

      // The source pair is written last so its DIRTY states are still in place while the other
      // slices copy from it.
      HDTGridObject.WriteChanges( arraysOfGridObjects, node, core );
    }


    public static void WriteToAllNodesCores( ArrayList arraysOfGridObjects, int node, int core )
    {
      int i, j, k;

      // write changes to other cores
      for ( i = 0; i < Platform.Current.Count; i++ )
      {
        // The inner bound uses each node's own core count; the j < gridObjects[ i
        // ].Length test below only skips cores past the end of a node's array.
        for ( j = 0; j < Platform.Current[ i ].Count; j++ )
        {
          if ( i != node || j != core )
          {
            foreach( HDTGridObject[][][] gridObjects in arraysOfGridObjects )
            {
              // Same guards as WriteChangesToAllNodesCores.
              if ( gridObjects != null && gridObjects[ node ][ core ] != null && j < gridObjects[ i ].Length && gridObjects[ i ][ j ] != null )
              {
                if ( gridObjects[ node ][ core ].Length == gridObjects[ i ][ j ].Length )
                {
                  for ( k = 0; k < gridObjects[ node ][ core ].Length; k++ )
                  {
                    // Copies any source object that is not INITIAL, whether it is dirty or
                    // refreshed.
                    if ( gridObjects[ i ][ j ][ k ] is HDTGridTextBoxObject && ((HDTGridTextBoxObject)gridObjects[ node ][ core ][ k ]).DataState != VALUE_STATUS.INITIAL )
                    {
                      ((HDTGridTextBoxObject)gridObjects[ i ][ j ][ k ]).Data = ((HDTGridTextBoxObject)gridObjects[ node ][ core ][ k ]).Data;
                      ((HDTGridTextBoxObject)gridObjects[ i ][ j ][ k ]).WriteReadTarget();
                    }
                  }
                }
                else
                {
                  // matching - registers and fields may be differnt
                  for ( int m = 0; m < gridObjects[ node ][ core ].Length; m++ )
                  {
                    for ( int n = 0; n < gridObjects[ i ][ j ].Length; n++ )
                    {
                      // Matches by register ID as in WriteChangesToAllNodesCores, using the
                      // not-INITIAL filter.
                      if ( gridObjects[ node ][ core ][ m ].TargetData is Register && gridObjects[ i ][ j ][ n ].TargetData is Register &&
                        ((Register)gridObjects[ node ][ core ][ m ].TargetData).ID == ((Register)gridObjects[ i ][ j ][ n ].TargetData).ID &&
                        ( ((HDTGridTextBoxObject)gridObjects[ node ][ core ][ m ]).DataState != VALUE_STATUS.INITIAL ) )
                      {
                        ((HDTGridTextBoxObject)gridObjects[ i ][ j ][ n ]).Data = ((HDTGridTextBoxObject)gridObjects[ node ][ core ][ m ]).Data;
                        ((HDTGridTextBoxObject)gridObjects[ i ][ j ][ n ]).WriteReadTarget();
                      }
                    }
                  }
                }
              }
            }
          }
        }
      }

      // The source pair is written last, after the other slices have copied from it.
      HDTGridObject.WriteAll( arraysOfGridObjects, node, core );
    }


    /// <summary>
    /// Perl code functions
    /// </summary>
    public static void PerlCodeRead( ArrayList arraysOfGridObjects, int node, int core, StreamWriter sw )
    {
      // Uses the same node/core for the emitted commands and for the array slice, and always emits
      // setcore.
      PerlCodeRead( arraysOfGridObjects, node, core, node, core, sw, true );
    }

    /// <summary>
    /// node and core are what the emitted script selects, while nodeIndex and coreIndex choose
    /// which array slice supplies the registers. This lets one slice be emitted under another
    /// node/core.
    /// </summary>
    public static void PerlCodeRead( ArrayList arraysOfGridObjects, int node, int core, int nodeIndex, int coreIndex, StreamWriter sw, bool setCore )
    {
      sw.WriteLine( "hdtPerl::setnode " + node + ";" );
      if ( setCore )
        sw.WriteLine( "hdtPerl::setcore " + core + ";" );

      string perlCode;
      foreach( HDTGridObject[][][] gridObjects in arraysOfGridObjects )
      {
        if ( gridObjects != null )
        {
          foreach( HDTGridObject gridObject in gridObjects[ nodeIndex ][ coreIndex ] )
          {
            if ( gridObject is HDTGridTextBoxObject && gridObject.TargetData is Register )
            {
              perlCode = ((Register)gridObject.TargetData).GetPerlCodeRefresh();
              // An empty string means the register has no refresh code, so nothing is written.
              // Otherwise the code is followed by a blank line.
              if ( perlCode != "" )
              {
                sw.WriteLine( perlCode );
                sw.WriteLine();
              }
            }
          }
        }
      }
    }

    public static void PerlCodeWriteChanges( ArrayList arraysOfGridObjects, int node, int core, StreamWriter sw )
    {
      PerlCodeWriteChanges( arraysOfGridObjects, node, core, node, core, sw, true );
    }

    /// <summary>
    /// Only text is written to sw. No target is touched and no state changes.
    /// </summary>
    public static void PerlCodeWriteChanges( ArrayList arraysOfGridObjects, int node, int core, int nodeIndex, int coreIndex, StreamWriter sw, bool setCore )
    {
      sw.WriteLine( "hdtPerl::setnode " + node + ";" );
      if ( setCore )
        sw.WriteLine( "hdtPerl::setcore " + core + ";" );

      string perlCode;
      foreach( HDTGridObject[][][] gridObjects in arraysOfGridObjects )
      {
        if ( gridObjects != null )
        {
          foreach( HDTGridObject gridObject in gridObjects[ nodeIndex ][ coreIndex ] )
          {
            // Only dirty register-backed objects are emitted, each with its current view text as
            // the value.
            if ( gridObject is HDTGridTextBoxObject && gridObject.DataState == VALUE_STATUS.DIRTY && gridObject.TargetData is Register )
            {
              perlCode = ((Register)gridObject.TargetData).GetPerlCodeWrite( gridObject.Data );
              if ( perlCode != "" )
              {
                sw.WriteLine( perlCode );
                sw.WriteLine();
              }
            }
          }
        }
      }
    }

    public static void PerlCodeWriteAll( ArrayList arraysOfGridObjects, int node, int core, StreamWriter sw, bool setNodeCore )
    {
      // Passes setCore as true, so setNodeCore alone decides whether both header lines appear.
      HDTGridObject.PerlCodeWriteAll( arraysOfGridObjects, node, core, node, core, sw, setNodeCore, true );
    }

    public static void PerlCodeWriteAll( ArrayList arraysOfGridObjects, int node, int core, int nodeIndex, int coreIndex, StreamWriter sw, bool setNodeCore, bool setCore )
    {
      // setcore can only be written together with setnode.
      if ( setNodeCore )
      {
        sw.WriteLine( "hdtPerl::setnode " + node + ";" );
        if ( setCore )
          sw.WriteLine( "hdtPerl::setcore " + core + ";" );
      }

      string perlCode;
      foreach( HDTGridObject[][][] gridObjects in arraysOfGridObjects )
      {
        if ( gridObjects != null )
        {
          foreach( HDTGridObject gridObject in gridObjects[ nodeIndex ][ coreIndex ] )
          {
            // Every register-backed text-box object is emitted regardless of its state.
            if ( gridObject is HDTGridTextBoxObject && gridObject.TargetData is Register )
            {
              perlCode = ((Register)gridObject.TargetData).GetPerlCodeWrite( gridObject.Data );
              if ( perlCode != "" )
              {
                sw.WriteLine( perlCode );
                sw.WriteLine();
              }
            }
          }
        }
      }
    }


    /// <summary>
    /// Save to text file
    /// </summary>
    public static void SaveToTextFile( ArrayList arraysOfGridObjects, int node, int core, StreamWriter sw, bool writeAddr )
    {
      SaveToTextFile( arraysOfGridObjects, node, core, sw, writeAddr, true );
    }

    /// <summary>
    /// Unlike the other routines, this one skips null entries inside the slice.
    /// </summary>
    public static void SaveToTextFile( ArrayList arraysOfGridObjects, int node, int core, StreamWriter sw, bool writeAddr, bool printNodeCore )
    {
      if ( printNodeCore )
        sw.WriteLine( "Node: " + node + ", Core: " + core + Environment.NewLine );

      foreach( HDTGridObject[][][] gridObjects in arraysOfGridObjects)
      {
        if ( gridObjects != null )
        {
          foreach( HDTGridObject gridObject in gridObjects[ node ][ core ] )
          {
            if ( gridObject != null )
            {
              // Each line is name, then the address when writeAddr is set and the object is a
              // text-box, then the data, each followed by two tabs. For example, a register at
              // address 0x1F0 prints "000001F0" as its address.
              sw.Write( gridObject.Name + "\t\t" );
              if ( gridObject is HDTGridTextBoxObject )
              {
                if ( writeAddr )
                  sw.Write( ((HDTGridTextBoxObject)gridObject).Address + "\t\t" );
              }
              sw.WriteLine( gridObject.Data + "\t\t" );
            }
          }

          // Two blank lines separate each array's section.
          sw.WriteLine( "" );
          sw.WriteLine( "" );
        }
      }
    }


    /// <summary>
    /// Walks every node and core in Platform.Current order, so every array must have a slice for
    /// each of them. Each section is followed by one extra blank line.
    /// </summary>
    public static void SaveAllToTextFile( ArrayList arraysOfGridObjects, StreamWriter sw, bool writeAddr )
    {
      for ( int i = 0; i < Platform.Current.Count; i++ )
      {
        for ( int j = 0; j < Platform.Current[ i ].Count; j++ )
        {
          SaveToTextFile( arraysOfGridObjects, i, j, sw, writeAddr );
          sw.WriteLine();
        }
      }
    }


    /// <summary>
    /// Check if object is dirty/initial
    /// </summary>
    public static bool IsDirty( ArrayList arraysOfGridObjects, int node, int core )
    {
      // Returns true at the first dirty text-box object. It returns false when there is none,
      // including for an empty list.
      foreach( HDTGridObject[][][] gridObjects in arraysOfGridObjects )
      {
        if ( gridObjects != null )
          foreach( HDTGridObject gridObject in gridObjects[ node ][ core ] )
          {
            if ( gridObject is HDTGridTextBoxObject )
            {
              if ( gridObject.DataState == VALUE_STATUS.DIRTY )
                return true;
            }
          }
      }

      return false;
    }

    /// <summary>
    /// Returns true at the first text-box object still in the INITIAL state, and false otherwise.
    /// </summary>
    public static bool IsInitial( ArrayList arraysOfGridObjects, int node, int core )
    {
      foreach( HDTGridObject[][][] gridObjects in arraysOfGridObjects )
      {
        if ( gridObjects != null )
          foreach( HDTGridObject gridObject in gridObjects[ node ][ core ] )
          {
            if ( gridObject is HDTGridTextBoxObject )
            {
              if ( gridObject.DataState == VALUE_STATUS.INITIAL )
                return true;
            }
          }
      }

      return false;
    }
  }

 


  /// <summary>
  /// The concrete editable grid object, with a hex edit mask and, for registers, a formatted
  /// address.
  /// </summary>
  [Serializable]
  public class HDTGridTextBoxObject : HDTGridObject, ISerializable
  {
    /// <summary>
    /// Built by HDTMaskEdit.GetHexMask from the target's bit width, or passed in directly by the
    /// mask constructor.
    /// </summary>
    string m_viewMask;
    /// <summary>
    /// Eight uppercase hex digits of a register's address ({0:X8}), or "" for other targets.
    /// </summary>
    string m_address;

    public HDTGridTextBoxObject( ITargetValue t )
      : base ( t )
    {
      m_viewData = "";
      // t is dereferenced here, so this constructor needs a non-null target.
      m_viewMask = HDTMaskEdit.GetHexMask( t.ValueSizeInBits );
      if ( t is Register )
        m_address = String.Format( "{0:X8}", ((Register)t).Address );
      else
        m_address = "";
    }

    // provide to handle field, which is without register display
    // but need to send notifications to related register display
    public HDTGridTextBoxObject( ITargetValue regField, HDTGridTextBoxObject registerDisplay )
      : base( regField )
    {
      m_viewData = "";
      m_viewMask = HDTMaskEdit.GetHexMask( regField.ValueSizeInBits );

      // Links the field view to the register view, so edits to this field reach the register
      // through FieldData. The reverse link is not made here; AddSubField on the register view
      // adds it. m_address is never assigned by this constructor, so Address returns null.
      m_relatedGridObjects.Add( registerDisplay );
    }

    /// <summary>
    /// No target, so the name is "", access is INVALID, and reads and writes do nothing.
    /// </summary>
    public HDTGridTextBoxObject( string mask ) // register with undefined size
      : base( null )
    {
      m_viewMask = mask;
      m_address = "";
    }


    public override HDTGridObject Copy()
    {
      // Rebuilds the copy from the same target (or the same mask), then copies the view state.
      // Relations, grid, indices and event handlers are not carried over.
      HDTGridTextBoxObject copyObj = ( this.m_targetData != null ) ? new HDTGridTextBoxObject( this.m_targetData ) : new HDTGridTextBoxObject( m_viewMask );
      Copy( copyObj );
      copyObj.m_viewMask = m_viewMask;
      copyObj.m_address = m_address;

      return copyObj;
    }

    internal virtual void ChangeData( string data, int position )
    {
      // Edits to read-only objects are dropped silently. Unlike the Data setter, this method does
      // not call RefreshView.
      if ( AccessPriv == ACCESS_RIGHT.READONLY )
        return;
      
      m_viewData = data;
      DataState = VALUE_STATUS.DIRTY;

      DataChanged();
    }

    /// <summary>
    /// Behaviors
    /// </summary>
    public string Address
    {
      get { return m_address; }
    }

    public void ReadTarget()
    {
      if ( m_targetData != null )
      {
        // The target is read first so that ReloadData copies the fresh value.
        m_targetData.ReadTarget();
        ReloadData();
      }
    }

    public void WriteTarget()
    {
      if ( m_targetData != null )
      {
        // The view text is pushed into the target before it is written, and the reload then takes
        // the target's resulting text and state.
        m_targetData.StrValue = m_viewData;
        m_targetData.WriteTarget();
        ReloadData();
      }
    }

    public void WriteReadTarget()
    {
      if ( m_targetData != null )
      {
        m_targetData.StrValue = m_viewData;
        // Same sequence as WriteTarget, but uses the target's combined write-and-read call.
        m_targetData.WriteReadTarget();
        ReloadData();
      }
    }

    public override string Data
    {
      get { return m_viewData; }
      set
      {
        // Assignments to a read-only object are ignored and its state is left as it was. INVALID
        // access does not block assignment.
        if ( AccessPriv != ACCESS_RIGHT.READONLY ) 
        {
          m_viewData = value;
          DataState = VALUE_STATUS.DIRTY;

          // Related objects are updated before this object is repainted.
          DataChanged();
          RefreshView();
        }
      }
    }

    public virtual void Reset()
    {
      // Goes through the Data setter, so the object becomes dirty and its related objects are
      // notified. Nothing happens if the object is read-only.
      Data = "0";
    }

    public virtual string Mask
    {
      get { return m_viewMask; }
      set { m_viewMask = value; }
    }


    public void AddSubField( HDTGridObject gridObject )
    {
      // There is no duplicate check, so an object added twice is notified twice.
      m_relatedGridObjects.Add( gridObject );
    }

    public override HDTGridObject FieldData
    {
      set
      {
        // Here the receiver acts as a register view and value is one of its sub-fields.
        // GetRegisterHexValue merges the field's text into the register text.
        if ( value.TargetData is ISubField )
        {
          ISubField subField = value.TargetData as ISubField;
          // modify current data with sub field's gui viewer
          m_viewData = subField.GetRegisterHexValue( m_viewData, value.Data );
          // The register view takes the field's state, so editing a field makes the register
          // dirty.
          DataState = value.DataState;
          RefreshView();

          // notify data changed to other related sub fields
          foreach( HDTGridObject gridObject in m_relatedGridObjects )
          {
              // Forwards to every other related sub-field whose bit range overlaps the changed
              // one, skipping the sender so it is not updated twice. The register view itself is
              // passed, so recipients take the else branch.
              if ( value != gridObject && gridObject.TargetData is ISubField )
              {
                  ISubField lastSubField = gridObject.TargetData as ISubField;
                  // Overlap test. For example, a changed field 4..7 and another at 6..9 match on
                  // the first clause, while 0..3 against 4..7 fails all three clauses. A changed
                  // field 5..6 inside 4..7 matches only on the third clause.
                  if ((subField.StartBit <= lastSubField.StartBit && subField.EndBit >= lastSubField.StartBit) ||
                      (subField.StartBit <= lastSubField.EndBit && subField.EndBit >= lastSubField.EndBit) ||
                      (subField.StartBit > lastSubField.StartBit && subField.EndBit < lastSubField.EndBit))
                  gridObject.FieldData = this;
              }
          }
        }
        else if ( m_targetData is ISubField ) 
        {
          // modify current data with sub field's gui viewer
          m_viewData = ((ISubField)m_targetData).GetFieldHexValue( value.Data );
          // Here the receiver is a field view and value is its register view, so the field's part
          // is extracted from the register text. Neither branch calls DataChanged, which stops the
          // cascade.
          DataState = value.DataState;
          RefreshView();
        }
      }
    }


    /// <summary>
    /// Serialization
    /// </summary>
    public HDTGridTextBoxObject( SerializationInfo info, StreamingContext context )
      : base ( info, context )
    {
      // deserialize for HDTGridTextBoxObject
      m_viewMask = (String) info.GetValue("HDTGridTextBoxObject_viewMask", typeof(System.String));
      // These keys must match GetObjectData. The base constructor has already restored the shared
      // fields.
      m_address = (String) info.GetValue("HDTGridTextBoxObject_address", typeof(System.String));
    }


    public override void GetObjectData( SerializationInfo info, StreamingContext context )
    {
      // serialize for HDTGridTextBoxObject
      info.AddValue( "HDTGridTextBoxObject_viewMask", m_viewMask );
      // The subclass values are added before the base values, and each key carries a class prefix
      // so the two sets cannot collide.
      info.AddValue( "HDTGridTextBoxObject_address", m_address );

      base.GetObjectData( info, context );
    }

  }
}
