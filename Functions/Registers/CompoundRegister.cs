/*
 * Fans one value out to a set of connected registers and then, when a misc function is configured,
 * issues one HDT misc command for the CPU mask. ExecuteWrite does this on the target directly.
 * GetPerlCodeWrite emits the same steps as Perl text: each connected register's own write text,
 * then command 0xF carrying the misc number.
 */
using System;
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.Functions.DB;

namespace LANLETRA.HDT.Functions.Registers {
    [Serializable]
    public class CompoundRegister : Register
    {
        private Register[] connectedRegs;
        private MISC_FUNCTION misc_func = MISC_FUNCTION.INVALID;        

        public CompoundRegister(CompoundRegisterData regData, Register[] connectedRegs, ulong cpuMask, Boolean hasSlave) : base(regData, cpuMask, hasSlave) {
            this.connectedRegs = connectedRegs;
            // Data values of 11 or more are rejected before the cast; a negative value passes and
            // later skips the misc command.
            if (regData.MiscFunction >= 11) {
                Console.WriteLine("Invalid Value in DB for ConnectedRegs: MiscFunction");
                throw new ApplicationException("Invalid Value in DB for ConnectedRegs: MiscFunction");
            }
            misc_func = (MISC_FUNCTION) regData.MiscFunction;
        }

        public override Boolean ExecuteWrite(){
            // Each connected register receives this register's value and writes itself, and their
            // return values are ignored; this method returns true once the loop and the misc call
            // finish without throwing.
            for (int i = 0; i < connectedRegs.Length; i++ ) {
                connectedRegs[i].Value = this.Value;
                connectedRegs[i].ExecuteWrite();
            }
            if( (int)misc_func >= 0 ) {
                JTagLib.Current.HDT_Misc(m_cpuMask, misc_func);
            }
            m_regStatus = VALUE_STATUS.WRITTEN;
            return true;
        }

		public override String GetPerlCodeWrite(String hexString)
		{
            //this function translates the code so that it can be used in a perl file

            String tempCode = "";
			hexString = hexString.PadLeft(16, '0');
            tempCode = tempCode + "# Begin writing compound register " + this.Name + Environment.NewLine;
            
            for (int i = 0; i < connectedRegs.Length; i++ )
            {
			    if(connectedRegs[i] != null)
			    {
				    tempCode = tempCode + connectedRegs[i].GetPerlCodeWrite(hexString)+ Environment.NewLine;
			    }
            }
			if ((int)misc_func >= 0 )
			{
				tempCode = tempCode + "$retStatus = hdtPerl::execute_hdt_command32 (0xF, 0, " + (int)misc_func +", 0);" + Environment.NewLine;
			}
			
			tempCode = tempCode + "# End writing compound register " + this.Name + Environment.NewLine;

            return tempCode;
		}
    }
}
