-- HDT data store: the tables the program reads through ODBC (DSNs HDT32DataStore, HDTDataStore).
-- Loaded by db/setup.sh into a freshly created database; every run drops and recreates it.
--
-- Table and column names are case-exact: table names are case-sensitive on Linux, and
-- CpuRecK7 / CacheArrayRec rows are mapped onto C# fields by XmlSerializer.
-- Column types are chosen for the casts in 011_LANLETRAHDTFunctions/src/DB/DB.Types.cs, as
-- Mono's System.Data.Odbc returns them from MariaDB Connector/ODBC:
--   TINYINT UNSIGNED -> Byte, SMALLINT -> Int16, INT -> Int32, VARCHAR -> String.
-- The FieldId / ID / FieldID columns that DataStore.GetRegisters joins with DataRelations must
-- have one type (INT) in every table.

-- One row per known CPU, looked up by CPUId = the 4-digit upper-case hex id ('0F51').
-- Column order matters: CPURec (below) is read by position, ProcName is column 7 (0-based).
CREATE TABLE CpuRecK7 (
    CPUId       VARCHAR(8)       NOT NULL PRIMARY KEY,
    FamilyId    TINYINT UNSIGNED NOT NULL,
    RevId       TINYINT UNSIGNED NOT NULL,
    DieId       TINYINT UNSIGNED NOT NULL,   -- PROCESSOR_DIE_ID 0..5
    Stepping    TINYINT UNSIGNED NOT NULL,
    NumPins     SMALLINT         NOT NULL,
    NumCMPs     TINYINT UNSIGNED NOT NULL,   -- cores per node
    ProcName    VARCHAR(64)      NOT NULL,
    RevKey      INT              NOT NULL    -- FamilyId*10000 + RevId*100 + Stepping
);

-- FrmPossumSelect: SELECT * FROM CPURec WHERE CPUId = ?, then GetValue(7) = ProcName.
CREATE VIEW CPURec AS
    SELECT CPUId, FamilyId, RevId, DieId, Stepping, NumPins, NumCMPs, ProcName, RevKey
    FROM CpuRecK7;

-- PCIDeviceFactory reads ItemArray[2] (the name) of rows matched on VendorIdString / VidDid.
CREATE TABLE PCIVendors (
    VendorId        INT          NOT NULL PRIMARY KEY,
    VendorIdString  VARCHAR(4)   NOT NULL,   -- 4 upper-case hex digits
    VendorName      VARCHAR(64)  NOT NULL
);

CREATE TABLE PCIDevices (
    DeviceSeq   INT          NOT NULL PRIMARY KEY,
    VidDid      VARCHAR(8)   NOT NULL,       -- vendor id text + device id text, e.g. '10221100'
    DeviceName  VARCHAR(64)  NOT NULL
);

-- Cache / TLB arrays per core. SeqId is the array id the features ask for (CACHES.*);
-- AddrRegister and DataRegister are RegUniIDs of core registers of class 10.
CREATE TABLE CacheArrayRec (
    SeqId         INT          NOT NULL PRIMARY KEY,
    CPURev_Low    INT          NOT NULL,
    CPURev_High   INT          NOT NULL,
    Name          VARCHAR(64)  NOT NULL,
    AddrRegister  VARCHAR(12)  NOT NULL,
    DataRegister  VARCHAR(12)  NOT NULL,
    ArrayID       INT          NOT NULL
);

-- Registers. RegUniID = class (1 hex digit, 2 for classes 16..19) + 10 hex digits; Address is
-- the hex text of the address the target is accessed at (for most rows the RegUniID's tail).
-- RegClass: REG_CLASS (1 GPR, 2 SRB, 3 MSR, 6 local APIC, 7 IO APIC, 8/9 PCI header 0/1,
-- 10 cache array, 11 DCT, 16..19 HT functions 0..3). RegDependent: 1 platform, 2 node, 3 core.
-- AccessRight: 0 RW, 1 RO, 2 WO. BuildPrivilege: 10 public, 30, 50.
-- FieldId links the register to its FieldRec rows (unique over all three register tables).
CREATE TABLE RegisterRec (
    SeqId            INT              NOT NULL,
    RegUniID         VARCHAR(12)      NOT NULL PRIMARY KEY,
    CPURev_Low       INT              NOT NULL,
    CPURev_High      INT              NOT NULL,
    Name             VARCHAR(64)      NOT NULL,
    Description      VARCHAR(128)     NULL,
    Address          VARCHAR(16)      NOT NULL,
    AccessRight      TINYINT UNSIGNED NOT NULL,
    ValueSizeInBits  INT              NOT NULL,
    RegClass         TINYINT UNSIGNED NOT NULL,
    BuildPrivilege   TINYINT UNSIGNED NOT NULL,
    RegDependent     TINYINT UNSIGNED NOT NULL,
    FieldId          INT              NOT NULL
);

-- A register shown as the concatenation of Reg0 (most significant) .. Reg3.
CREATE TABLE CombinationRegisterRec (
    SeqId            INT              NOT NULL,
    RegUniID         VARCHAR(12)      NOT NULL PRIMARY KEY,
    CPURev_Low       INT              NOT NULL,
    CPURev_High      INT              NOT NULL,
    Name             VARCHAR(64)      NOT NULL,
    Description      VARCHAR(128)     NULL,
    Address          VARCHAR(16)      NOT NULL,
    AccessRight      TINYINT UNSIGNED NOT NULL,
    ValueSizeInBits  INT              NOT NULL,
    RegClass         TINYINT UNSIGNED NOT NULL,
    BuildPrivilege   TINYINT UNSIGNED NOT NULL,
    RegDependent     TINYINT UNSIGNED NOT NULL,
    FieldId          INT              NOT NULL,
    Reg0             VARCHAR(12)      NULL,
    Reg1             VARCHAR(12)      NULL,
    Reg2             VARCHAR(12)      NULL,
    Reg3             VARCHAR(12)      NULL
);

-- A register whose write goes to Register1..6 and then runs HDT_Misc(MiscFunction), -1 = none.
CREATE TABLE CompoundRegisterRec (
    SeqId            INT              NOT NULL,
    RegUniID         VARCHAR(12)      NOT NULL PRIMARY KEY,
    CPURev_Low       INT              NOT NULL,
    CPURev_High      INT              NOT NULL,
    Name             VARCHAR(64)      NOT NULL,
    Description      VARCHAR(128)     NULL,
    Address          VARCHAR(16)      NOT NULL,
    AccessRight      TINYINT UNSIGNED NOT NULL,
    ValueSizeInBits  INT              NOT NULL,
    RegClass         TINYINT UNSIGNED NOT NULL,
    BuildPrivilege   TINYINT UNSIGNED NOT NULL,
    RegDependent     TINYINT UNSIGNED NOT NULL,
    FieldId          INT              NOT NULL,
    Register1        VARCHAR(12)      NULL,
    Register2        VARCHAR(12)      NULL,
    Register3        VARCHAR(12)      NULL,
    Register4        VARCHAR(12)      NULL,
    Register5        VARCHAR(12)      NULL,
    Register6        VARCHAR(12)      NULL,
    MiscFunction     SMALLINT         NOT NULL
);

-- Bit fields of registers (FieldId = the register's FieldId); names unique within a register.
CREATE TABLE FieldRec (
    ID              INT           NOT NULL PRIMARY KEY,
    FieldId         INT           NOT NULL,
    AccessRight     INT           NOT NULL,
    StartBit        INT           NOT NULL,
    EndBit          INT           NOT NULL,
    BuildPrivilege  INT           NOT NULL,
    Name            VARCHAR(64)   NOT NULL,
    Description     VARCHAR(128)  NULL,
    CPURev_Low      INT           NOT NULL,
    CPURev_High     INT           NOT NULL
);

-- Named values of a field (FieldID = FieldRec.ID), shown in combo boxes.
CREATE TABLE FieldValuesRec (
    FieldID   INT          NOT NULL,
    Name      VARCHAR(64)  NOT NULL,
    HexValue  VARCHAR(16)  NOT NULL
);

-- config.ini lines per platform for the DCT init script (Data carries its own line breaks).
-- Note: DCTInit.cs orders by the bare word Index, which MariaDB only accepts quoted (`Index`).
CREATE TABLE DCTInitData (
    Platform  VARCHAR(32)   NOT NULL,
    `Index`   INT           NOT NULL,
    Data      VARCHAR(255)  NOT NULL
);
