/*
 * Holds one target register's value, access metadata and named bit fields, and moves the value
 * between this object and the hardware through JTagLib. A value enters through Value, StrValue or
 * SetBitsValue, which mark it DIRTY when it changes. WriteTarget, WriteDirty and WriteReadTarget
 * push it out and ReadTarget pulls it in, each first resetting the warning code through
 * IsValidAccess. BatchRead and BatchWrite turn many registers into BatchElement lists, run them in
 * one HDT_DoBatch call and hand the results back to each register.
 */
using System;
using System.Collections;
using System.Data.SqlClient;
using LANLETRA.HDT.Functions.DB;
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.Functions.HDTProperties;

namespace LANLETRA.HDT.Functions.Registers {
	/// <summary>
	/// The Register class holds information about a Register
	/// such as its Name, Address, etc. 
	/// </summary>
    [Serializable]    
    public class Register : ITargetValueWithSubFields, ITargetValue, ISherlock {
		public delegate void RegisterReadDelegate (Register sender, RegisterArgs e);
		public delegate void RegisterWriteDelegate(Register sender, RegisterArgs e);

		/// <summary>
		/// Selects which CPUs each JTagLib call addresses; ChangeCpuMask replaces it after
		/// construction.
		/// </summary>
		protected ulong m_cpuMask;
		protected RegisterData m_registerData;

		//This event wil be fired whenever the register is read.
        private RegisterReadDelegate m_onRegisterRead;
        //Need to handle deserialization of this event from HDTForms...
        [NonSerialized]
        private RegisterWriteDelegate m_onRegisterWrite;

        /// <summary>
        /// Subscribers are added and removed under a lock on this instance; the read event can only
        /// be subscribed from inside this class.
        /// </summary>
        private event RegisterReadDelegate OnRegisterRead {
            add { lock (this) { m_onRegisterRead += value; } }
            remove { lock (this) { m_onRegisterRead -= value; } }
        }

        public event RegisterWriteDelegate OnRegisterWrite {
            add { lock (this) { m_onRegisterWrite += value; } }
            remove { lock (this) { m_onRegisterWrite -= value; } }
        }

		#region private members
		/// <summary>
		/// m_regFields holds every field, while m_privilegeFields holds only those whose
		/// BuildPrivilege is at most Build.ACCESS_PRIVILEGE; the constructor and AddRegField keep
		/// the two in step.
		/// </summary>
		protected ArrayList m_regFields = new ArrayList();
        protected ArrayList m_privilegeFields = new ArrayList();
        protected bool m_notifyWriteChange = true;
		/// <summary>
		/// All ones until a read or an assignment replaces it; while the status is still INITIAL,
		/// WriteTarget and BatchWrite do not send it.
		/// </summary>
		protected ulong m_qwRegisterValue = 0xffffffffffffffff;
        /// <summary>
        /// Bits where the master and slave reads disagreed in the last slave-mode read; registers
        /// without a slave keep 0 here.
        /// </summary>
        protected ulong m_xorValue = 0;
		protected VALUE_STATUS m_regStatus = VALUE_STATUS.INITIAL;
		protected REG_WARNING_CODE m_warningCode = REG_WARNING_CODE.ACCESS_OK;
        protected Boolean m_hasSlave = false;
		#endregion

		#region public member
		public Register(RegisterData regData, ulong cpuMask, Boolean hasSlave) {
			this.m_registerData = regData;
			this.m_qwRegisterValue = 0xffffffffffffffff;
			this.m_cpuMask = cpuMask;
			//foreach subfield within regData, turn into a register field for this register
			foreach( FieldRec subField in regData.SubFields ){
				RegisterField newRS = new RegisterField(subField, this);
				this.m_regFields.Add(newRS);
                //Add field to the FieldsFilteredByBuildPriv list if this register
                //meets the build's minimum privilege level. This dramatically lowers
                //the number of lines of data displayed in the Register TreeView.
                if (newRS.BuildPrivilege <= Build.ACCESS_PRIVILEGE) {
                    m_privilegeFields.Add(newRS);
                }
			}

            m_hasSlave = hasSlave;
		}

		/// <summary>
		/// Only the first field whose name matches exactly is changed; an unknown name changes
		/// nothing.
		/// </summary>
		public void SetFieldValue( string fieldName, ulong data ) {
			foreach( RegisterField rs in m_regFields ){
				if( rs.Name.Equals( fieldName ) ){
					rs.Value = data;
					break;
				}
			}
		}

		/// <summary>
		/// Returns 0 for an unknown name, which cannot be told apart from a field holding 0.
		/// </summary>
		public ulong GetFieldValue( string fieldName ){
			ulong retValue = 0;
			foreach( RegisterField rs in m_regFields ){
				if( rs.Name.Equals( fieldName ) ){
					retValue = rs.Value ;
					break;
				}
			}
			return retValue;
		}
        /// <summary>
        /// /return a RegisterField Object 
        /// </summary>
        /// <param name="fieldName"></param>
        /// <returns></returns>
        public RegisterField GetRegisterField(string fieldName)
        {
            RegisterField retValue = null ;
            foreach (RegisterField rs in m_regFields)
            {
                if (rs.Name.Equals(fieldName))
                {
                    retValue = rs;
                    break;
                }
            }
            // Unlike GetFieldValue, a miss is logged and null is returned, so callers must check
            // for null.
            if (retValue == null)
            {
                Logger.log.Info("Could not find field: " + fieldName);
            }
            return retValue;
        }


        internal virtual Boolean ExecuteRead() {
			try 
            {
                if (!m_hasSlave)
                {
                    m_qwRegisterValue = JTagLib.Current.HDT_Read(m_cpuMask, (byte)this.RegisterType, this.Address, (byte)this.ValueSizeInBits);
                }
                else if(m_hasSlave)
                {
                    #region Read from the master, user selectable
                    // The current configuration is saved first because the reads switch it; the
                    // master read must come before SetSherlockTest, and the restore at the end
                    // brings back the saved setting with OpType forced to 1.
                    JL_CONFIG jTagConfigInitial = JTagLib.Current.GetSherlockValue();
                    JTagLib.Current.SetSherlockGold();
			        m_qwRegisterValue = JTagLib.Current.HDT_Read(m_cpuMask, (byte)this.RegisterType, this.Address, (byte)this.ValueSizeInBits);
                    #endregion
                    #region Read from the slave
                    JTagLib.Current.SetSherlockTest();
                    ulong slave_qwRegisterValue = 0;
                    slave_qwRegisterValue = JTagLib.Current.HDT_Read(m_cpuMask, (byte)this.RegisterType, this.Address, (byte)this.ValueSizeInBits);
                    #endregion
                    #region Compare master and slave value
                    // A nonzero XOR marks the bits where master and slave differ; only the master
                    // value is kept as this register's value.
                    m_xorValue = m_qwRegisterValue ^ slave_qwRegisterValue;
                    #endregion
                    #region Set back to previous configuration
                    jTagConfigInitial.OpType = 1;
                    JTagLib.Current.SetSherlockValue(jTagConfigInitial);
                    #endregion
                }
			}
			catch( System.Exception e ) {
                Logger.log.Error(e.Message, e);
				this.m_warningCode |= REG_WARNING_CODE.ACCESS_ERROR;
				return false;
			}
			return true;
		}
        /// <summary>
        /// Must be run on every register before a Batch Read.
        /// </summary>
        /// <returns></returns>
        public Boolean ReadTarget() {
            Boolean ret = false;
            // IsValidAccess runs first because it resets the warning code, so the
            // INVALID_ACCESS_WO flag from ReadAccess survives; when either check fails there is no
            // read and no event.
            if (IsValidAccess() && ReadAccess()) {
				ret = ExecuteRead();
				if( ret ) {
					this.m_regStatus = VALUE_STATUS.REFRESHED;
                    if (m_onRegisterRead != null) {
						this.m_onRegisterRead(this, new RegisterArgs(this.Value));
					}
				}			
			}
			//else Do nothing since it is not a valid target registers here, invalid access is already handled in validaccess above
			return ret;
		}

		/// <summary>
		/// Performs the raw write only; status changes and notifications are left to callers such
		/// as WriteTarget.
		/// </summary>
		public virtual Boolean ExecuteWrite() {
				try {
					JTagLib.Current.HDT_Write(this.m_cpuMask, (byte)this.RegisterType, this.Address, (byte)this.ValueSizeInBits, this.Value );
				}catch(System.Exception){
					this.m_warningCode |= REG_WARNING_CODE.ACCESS_ERROR;
					return false;
				}
			return true;
		}

        /// <summary>
        /// Write value of this register to target - must be run before a Batch Write
        /// </summary>
        /// <returns></returns>
        public Boolean WriteTarget() {
            Boolean ret = false;
			// A register still INITIAL has never been given a value, so it is not written; the
			// write event fires only on success and while NotifyWriteChange is true.
			if ( IsValidAccess() && WriteAccess() && DataState != VALUE_STATUS.INITIAL ) {
				ret = ExecuteWrite();
				if( ret ) {
					m_regStatus = VALUE_STATUS.WRITTEN;
                    if (NotifyWriteChange && m_onRegisterWrite != null) {
						this.m_onRegisterWrite(this, new RegisterArgs(this.Value));
					}
				}
			}//else Do nothing since it is not a valid target registers here, invalid access is already handled in validaccess above
			return ret;
		}

		#region Batch Write
        public Boolean WriteDirty() {
			Boolean retValue = true;
			// A register that is not DIRTY counts as success without touching the target.
			if( DataState == VALUE_STATUS.DIRTY )
				retValue = WriteTarget();
            return retValue;
		}

        /// <summary>
        /// Writes when writable, then reads back when readable; the returned result is that of the
        /// read when one happens, otherwise that of the write. A write-only register therefore
        /// still gets INVALID_ACCESS_WO from ReadAccess.
        /// </summary>
        public Boolean WriteReadTarget() {
            Boolean ret = false;
            if (IsValidAccess()) {
                if (WriteAccess()) {
                    ret = ExecuteWrite();
                    if (ret) {
                        m_regStatus = VALUE_STATUS.WRITTEN;
                    }
                }
                if (ReadAccess()) {
                    ret = ExecuteRead();
                    if (ret) {
                        m_regStatus = VALUE_STATUS.REFRESHED;
                    }
                }
                // The write event, not the read event, is raised here, carrying the value after
                // the read-back.
                if (m_regStatus == VALUE_STATUS.WRITTEN ||
                    m_regStatus == VALUE_STATUS.REFRESHED) {
                    if (NotifyWriteChange && this.m_onRegisterWrite != null) {
                        this.m_onRegisterWrite(this, new RegisterArgs(this.Value));
                    }
                }
            }//else Do nothing since it is not a valid target registers here. Invalid access is already handled in validaccess above.
            return ret;
		}

        #endregion
        private Boolean IsValidAccess() {
            Boolean validcheck = true; // The default is valid.
            // Every call restarts the warning code at ACCESS_OK, so flags from earlier operations
            // are dropped; a low DBRDY or a failed query makes the access invalid.
            m_warningCode = REG_WARNING_CODE.ACCESS_OK;
            try {
                if (!JTagLib.Current.GetDBRdyAsserted(m_cpuMask)) {
                    m_warningCode |= REG_WARNING_CODE.DBRDY_LOW;
                    validcheck = false;
                }
            } catch (Exception ex) {
                Logger.log.Error("Unable to get DBReady status: " + ex.ToString());
                validcheck = false;
                m_warningCode |= REG_WARNING_CODE.ACCESS_ERROR;
            }
            return validcheck;
        }
        /// <summary>
        /// Both checks record an access-right warning as a side effect, including when called from
        /// the Perl generators.
        /// </summary>
        protected Boolean ReadAccess() {
            Boolean read = (AccessRight == ACCESS_RIGHT.READONLY
				|| AccessRight == ACCESS_RIGHT.READWRITE);
            if (!read) {
                m_warningCode |= REG_WARNING_CODE.INVALID_ACCESS_WO;
            }

			return read;
		}
		protected Boolean WriteAccess() {
            Boolean write = (AccessRight == ACCESS_RIGHT.WRITEONLY
				|| AccessRight == ACCESS_RIGHT.READWRITE);
			if( !write )
				m_warningCode |= REG_WARNING_CODE.INVALID_ACCESS_RO;
			return write;
		}

        public virtual ulong GetBitsValue(int startBit, int endBit) {
            ulong retValue = 0;
            if ((startBit <= endBit) && endBit < ValueSizeInBits) // the condition should be fullfilled so that we should have a valid mask
            {
                // Example with startBit 4, endBit 7 and Value 0xABCD: mask1 becomes 0xFF, mask2
                // ends in F0, their AND is 0xF0, and the result is 0xC. An invalid range returns
                // 0.
                ulong mask1 = 0xffffffffffffffff; // the register mask is assumed to be 64 bit
                mask1 <<= endBit + 1;

                // For endBit 63 the shift count 64 is taken modulo 64 by C#, leaving mask1 all
                // ones; that is already the needed mask, so it is not inverted.
                if (mask1 != 0xFFFFFFFFFFFFFFFF) mask1 = ~mask1;




                ulong mask2 = 0xffffffffffffffff; // the register mask is assumed to be 64 bit

                mask2 <<= startBit;

                mask1 &= mask2;

                ulong tmp = Value & mask1;
                retValue = tmp >> startBit;
            }
            return retValue;
		}
		public virtual ulong SetBitsValue(int startBit, int endBit, ulong bitsValue) {
			if( startBit <= endBit && endBit < ValueSizeInBits ) {
                // creating a mask to cope the specified bits only.
                ulong mask = 0xffffffffffffffff;
                // the register mask is assumed to be 64 bits
				mask <<= startBit; // through a startBit

				ulong mask2 = 0xffffffffffffffff;
				// Right-shifting by 64 - (endBit + 1) keeps bits 0 to endBit; with startBit 4 and
				// endBit 7 the combined mask is 0xF0.
				mask2 >>= 64 - (endBit+1);

                mask &= mask2;

                ulong temp = this.Value;

                //prepare the value to be written
                bitsValue <<= startBit;
                // Bits of bitsValue beyond the field width are dropped. Writing 3 into bits 4-7 of
                // 0xABCD gives 0xAB3D.
                bitsValue &= mask;

                temp &= ~mask;

				// Going through Value marks the register DIRTY when the result differs.
				this.Value = temp | bitsValue;
            }else {
                // An invalid range only logs and leaves the value unchanged, and that value is
                // still returned.
                Logger.log.Error("Setting invalid bits on the register");
            }
			return this.Value;
		}

        public Boolean HasSlave {
            get {return m_hasSlave;}
        }

		public virtual ulong Value {
			get {
                return m_qwRegisterValue; 
            }
			set {
				// Assigning the same value keeps the current status, so a REFRESHED register is
				// not made DIRTY by an unchanged assignment.
				if( value != this.m_qwRegisterValue )
					this.m_regStatus = VALUE_STATUS.DIRTY;
				this.m_qwRegisterValue = value;
			}
		}

		public virtual string StrValue{
  			get {
                string retStr;
                // One hex digit per four bits, rounded up: 12 bits give three digits and 64 bits
                // give sixteen.
                string hexString = "{0:X" + ((this.ValueSizeInBits + 3) / 4) + "}";
                retStr = String.Format(hexString, this.m_qwRegisterValue);
               return retStr;
            }
			set {
                //Don't do anything if value is empty
                if (value.Length > 0 && Convert.ToUInt64(value, 16) != this.m_qwRegisterValue) {
                    // Convert.ToUInt64 throws on text that is not hexadecimal; the field is set
                    // directly rather than through the Value property.
                    this.m_qwRegisterValue = Convert.ToUInt64(value, 16);
                    this.m_regStatus = VALUE_STATUS.DIRTY;
                }
			}
		}

        public virtual string XORValue {
  			 get { 
				string strReturn = null;
                // Null means no difference was recorded.
                if (this.m_xorValue > (ulong)0) {
                    string hexString = "{0:X" + ((this.ValueSizeInBits + 3) / 4) + "}";
                    strReturn = String.Format(hexString, this.m_xorValue);
                }
				return strReturn;
			}
        }



        public int ValueSizeInBits {
            get {return m_registerData.ValueSize;}
        }
        public string Name {
            get {return m_registerData.Name;}
        }
        public String ID {
            get {return m_registerData.RegId;}
        }
        public int Category {
            get {return 1;}
        }
        public String Description {
            get {return m_registerData.Description;}
        }
        public ACCESS_RIGHT AccessRight {
            get {return m_registerData.Access;}
        }
        public BUILD_PRIVILEGE BuildPrivilege {
            get {return m_registerData.BuildPrivilege;}
        }
        public REG_CLASS RegisterType {
            get {return m_registerData.RegisterType;}
        }
        public virtual VALUE_STATUS DataState {
            get {return m_regStatus;}
        }
        public ulong Address {
            get {return m_registerData.Address;}
        }
        public REG_DEPENDENT Dependency {
            get {return m_registerData.Dependency;}
        }

        #region ISherlock Implementation
        /// <summary>
        /// Sets the status with no other effect; BatchWrite uses it to mark registers WRITTEN.
        /// </summary>
        public void ChangeDataState(VALUE_STATUS status) {
            this.m_regStatus = status;
        }

        /// <summary>
        /// An override that returns more elements must also change BatchElementCount and
        /// SetBatchElements, since BatchRead splits the results by that count.
        /// </summary>
        public virtual ArrayList GetBatchElements(byte operationType) {
            ArrayList list = new ArrayList();
            list.Add(GetBatchElement(operationType));
            return list;
        }

        internal BatchElement GetBatchElement(byte operationType) {
            BatchElement batchElements = new BatchElement();
            batchElements.Address = this.Address;
            batchElements.AddrType = (byte)this.RegisterType;
            batchElements.CPUMask = (ulong)m_cpuMask;
            batchElements.OpType = operationType;
            batchElements.sizeInBits = (byte)this.ValueSizeInBits;
            batchElements.Value = this.Value;
            // -1 is the preset result, and SetBatchElement treats any negative result as a failed
            // access.
            batchElements.Result = -1; 
            return batchElements;
        }

        public virtual int BatchElementCount {
            get { return 1; }
        }

        public virtual void SetBatchElements(ArrayList be) {
            // Any other count is ignored, leaving the value and status unchanged.
            if (be.Count == 1) {
                SetBatchElement((BatchElement)be[0]);
            }
        }

        protected void SetBatchElement(BatchElement be) {
            if (be.Result < 0) {    // Negative result indicates an HDT_Access() error
                m_warningCode = REG_WARNING_CODE.ACCESS_ERROR;
                return;
            }
            // The Value setter may mark it DIRTY; the status is then set to REFRESHED and the
            // warning code replaced rather than combined.
            this.Value = be.Value;
            m_regStatus = VALUE_STATUS.REFRESHED;
            m_warningCode = REG_WARNING_CODE.ACCESS_OK;
        }
        #endregion

		/// <summary>
		/// Array of RegisterFields.
		/// </summary>
        public ArrayList RegisterFields {
			get { return m_regFields; }
		}
        /// <summary>
        /// Array of RegisterFields filtered by the build's privilege level.
        /// </summary>
        public ArrayList DisplayableFields {
            get { return m_privilegeFields; }
        }

        public void AddRegFields(ArrayList fields) {
			foreach( FieldRec field in fields ) {
				AddRegField(field);
			}
		}

		private void AddRegField(FieldRec fieldRec) {
			Boolean foundDuplicate = false;
			foreach( RegisterField rs in m_regFields ){
				// Names are compared exactly; a field whose name already exists is skipped, so
				// adding the same list twice changes nothing.
				if (rs.Name.Equals(fieldRec.Name)) {
					foundDuplicate = true;
					break;
				}
			}
			if( !foundDuplicate ) {
                RegisterField newRS = new RegisterField(fieldRec, this);
                m_regFields.Add(newRS);
                if (newRS.BuildPrivilege <= Build.ACCESS_PRIVILEGE) {
                    m_privilegeFields.Add(newRS);
                }
			}
		}

        public REG_WARNING_CODE WarningCode {
            get { return m_warningCode; }
            // The setter can only add flags; they are cleared by IsValidAccess or by a successful
            // SetBatchElement.
            set { m_warningCode |= value; } //Multiple warnings possible, used to report register read errors
        }

        public Boolean NotifyWriteChange {
            get { return this.m_notifyWriteChange; }
            set { this.m_notifyWriteChange = value; }
        }
        public void ChangeCpuMask(ulong newCpuMask) {
            m_cpuMask = newCpuMask;
        }
		#endregion

        internal static Register Create(RegisterData registerData, ulong mask, int nodeIndex, RegisterList regList, Boolean hasSlave) {
            Register reg = null;
            // Only the default branch uses hasSlave; nodeIndex goes only to DctRegister and
            // regList only to LocalAPICRegister.
            switch (registerData.RegisterType) {
                case REG_CLASS.APIC_LOCAL:
                    reg = new LocalAPICRegister(registerData, regList, mask);
                    break;
                case REG_CLASS.APIC_IO:
                    reg = new IOAPICRegister(registerData, mask);
                    break;
                case REG_CLASS.DCT_REGISTER:
                    reg = new DctRegister(registerData, nodeIndex, mask);
                    break;
                default:
                    reg = new Register(registerData, mask, hasSlave);
                    break;
            }
			return reg;
		}

        public static Boolean SetBits(Register register, ulong bits) {
            Boolean success = false;
            if (register != null) {
                // The read result is not checked, so a failed read leaves the previous Value for
                // the comparison. Example: Value 0x10 with bits 0x11 writes back 0x11 and returns
                // the outcome of WriteReadTarget.
                register.ReadTarget();

                if ((register.Value & bits) == bits) {           // Value already set
                    success = true;
                } else {
                    register.Value = register.Value | bits;
                    success = register.WriteReadTarget();
                }
            } else {
                Console.WriteLine("Attempting to write to an invalid Register");
            }
			return success;
		}

        public static Boolean ClearBits(Register register, ulong bits) {
            Boolean success = false;
            if (register != null) {
                register.ReadTarget();

                // If none of the bits is set, nothing is written and true is returned; otherwise
                // only those bits are cleared, so 0x13 with bits 0x11 becomes 0x02.
                if ((register.Value & bits) == 0) {           // Value already cleared
                    success = true;
                } else {
                    register.Value = register.Value & ~bits;
                    success = register.WriteReadTarget();
                }
            } else {
                Console.WriteLine("Attempting to write to an invalid Register");
            }
			return success;
		}


        #region PERL functions

        /// <summary>
        /// Emits Perl that zeroes $Name_hi and $Name_lo and reads the register into them by
        /// reference; nothing is sent to the target.
        /// </summary>
        public virtual string GetPerlCodeRefresh() {
            //this function translates the code so that it can be used in a perl file
            string tempCode = "";
            if (ReadAccess()) {
                tempCode = tempCode + "# Begin reading " + this.Name + Environment.NewLine;

                String registerVarName;
                // The 64-bit address is split into high and low dwords for the two Perl address
                // arguments.
                ulong highAddress = this.Address >> 32;
                ulong lowAddress = this.Address & 0xFFFFFFFF;
                object[] para;
                registerVarName = Name.Replace(" ", "");
                tempCode = tempCode + "$" + registerVarName + "_hi=0; $" + registerVarName + "_lo=0; $retStatus=0;" + Environment.NewLine;

                para = new object[5] {
                                                        highAddress,
                                                        lowAddress, 
                                                        this.ValueSizeInBits,
                                                        registerVarName, 
                                                        registerVarName
                                                   };

                // Only GPR, SRB and MSR registers get a Perl call; any other type yields just the
                // begin and end comment lines.
                if (RegisterType == REG_CLASS.GPR) {
                    tempCode += string.Format("$retStatus = hdtPerl::read_gpr32 0x{0:x8}, 0x{1:x8}, {2}, \\${3}_hi, \\${4}_lo;" + Environment.NewLine, para);
                } else if (RegisterType == REG_CLASS.SRB) {
                    tempCode += string.Format("$retStatus = hdtPerl::read_sr32 0x{0:x8}, 0x{1:x8}, {2}, \\${3}_hi, \\${4}_lo;" + Environment.NewLine, para);
                } else if (RegisterType == REG_CLASS.MSR) {
                    tempCode += string.Format("$retStatus = hdtPerl::read_msr32 0x{0:x8}, 0x{1:x8}, {2}, \\${3}_hi, \\${4}_lo;" + Environment.NewLine, para);
                }
                tempCode = tempCode + "# End reading " + this.Name + Environment.NewLine;

            }
            return tempCode;
        }

        /// <summary>
        /// Only text is produced; a non-writable register yields an empty string and an
        /// INVALID_ACCESS_RO flag.
        /// </summary>
        public virtual String GetPerlCodeWrite(String hexString) {
            //this function translates the code so that it can be used in a perl file

            String tempCode = "";
            // Padding to 16 digits lets the two Substring calls take the first and last eight hex
            // digits; "1234" gives 0x00000000 in {3} and 0x00001234 in {4}.
            hexString = hexString.PadLeft(16, '0');
            if (WriteAccess()) {
                tempCode = tempCode + "# Begin writing " + this.Name + Environment.NewLine;

                ulong highAddress = this.Address >> 32;
                ulong lowAddress = this.Address & 0xFFFFFFFF;

                ulong lowWord = Convert.ToUInt64(hexString.Substring(0, 8), 16);
                ulong highWord = Convert.ToUInt64(hexString.Substring(8, 8), 16);
                object[] para;
                tempCode = tempCode + "$retStatus=0;" + Environment.NewLine;
                para = new object[5] {
                                                        highAddress,
                                                        lowAddress, 
                                                        this.ValueSizeInBits,
                                                        lowWord, 
                                                        highWord
                                                   };

                if (RegisterType == REG_CLASS.GPR) {
                    tempCode += string.Format("$retStatus = hdtPerl::write_gpr32 0x{0:x8}, 0x{1:x8}, {2}, 0x{3:x8}, 0x{4:x8};" + Environment.NewLine, para);
                } else if (RegisterType == REG_CLASS.SRB) {
                    tempCode += string.Format("$retStatus = hdtPerl::write_sr32 0x{0:x8}, 0x{1:x8}, {2}, 0x{3:x8}, 0x{4:x8};" + Environment.NewLine, para);
                } else if (RegisterType == REG_CLASS.MSR) {
                    tempCode += string.Format("$retStatus = hdtPerl::write_msr32 0x{0:x8}, 0x{1:x8}, {2}, 0x{3:x8}, 0x{4:x8};" + Environment.NewLine, para);
                }
                tempCode = tempCode + "# End writing " + this.Name + Environment.NewLine;
            }
            return tempCode;
        }

        #endregion

		public static Boolean BatchRead(ArrayList registers) {
			BatchElement[] elements;
			ArrayList elementList = new ArrayList();

			Boolean success = true;
            
			// Elements are collected in register order with operation type 0, and the single batch
			// result is split back in that same order using each register's BatchElementCount.
			foreach( Register register in registers) {
                elementList.AddRange(register.GetBatchElements((byte)0));
			}

            elements = JTagLib.Current.HDT_DoBatch(elementList);

			ArrayList resultList = new ArrayList(elements);
			int index = 0;
			foreach( Register register in registers) {
				// Relies on the batch returning one element per request, in request order.
				register.SetBatchElements(resultList.GetRange(index, register.BatchElementCount));
				index += register.BatchElementCount;
				if( success && // If any regs have errors, Batch should return false, but other regs should update
					register.WarningCode != 0 ) {
					success = false;
				}
			}
			return success;
		}

		public static void BatchWrite(ArrayList registers) {
			ArrayList list = new ArrayList();
			foreach( Register register in registers ) {
                // INITIAL registers are left out, so only registers that have been given a value
                // are sent; operation type 1 marks a write.
                if (register.DataState != VALUE_STATUS.INITIAL) {
                    list.AddRange(register.GetBatchElements((byte)1));
                }
			}
			// The whole list is reversed, so the batch runs from the last register to the first,
			// and a register with several elements has them reversed too.
			list.Reverse();

			// The returned results are not examined; every register that was sent is marked
			// WRITTEN afterward.
			JTagLib.Current.HDT_DoBatch(list);

            foreach (Register register in registers) {
                if (register.DataState != VALUE_STATUS.INITIAL) {
                    register.ChangeDataState(VALUE_STATUS.WRITTEN);
                }
			}
		}
	}
}
