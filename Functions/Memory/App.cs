/*
 * Runs the native disassembler wrapper once on a fixed byte buffer and prints what it decoded:
 * mnemonic text, length, long-opcode flag, opcode byte, displacement and ModRM reg field, then
 * releases the native instance.
 */
using System;

namespace LANLETRA.HDT.Functions.Memory
{	
		public class App
		{
		       static byte[] inst = {
		                                0x8b,
		                                0xec,
		                                0x83,
		                                0xec,
		                                0x0c,
		                                0x68,
		                                0x00,
		                                0x01,
		                                0x00,
		                                0x00,
		                                0xe8,
		                                0x60,
		                                0x7e,
		                                0x00,
		                                0x00,
		                                0x00,
		                                0x00,
		                                0x00,
		                                0x00
		                            };
		
			public static void Main()
			{
				DISASM	disasm = new DISASM();
		
				// The getters below take only the native handle, so they report on this decode.
				string mnemonic = disasm.Disassemble(inst,0);
				{
					Console.WriteLine("Mnemonics ==> "+mnemonic);
				}
				Console.WriteLine("Length ==> "+disasm.GetLength());
				Console.WriteLine("LongOpCode ==> "+disasm.IsLongopcode());
				Console.WriteLine("GetOpCode ==> "+disasm.GetOpcode());
				// GetDisplacement resets ul_val to 0 before checking, so if the instruction has no
				// displacement this MaxValue start is overwritten and 0 is printed.
				ulong ul_val = ulong.MaxValue;
				disasm.GetDisplacement(ref ul_val);
				Console.WriteLine("Displacement ==> "+ul_val);
				Console.WriteLine("GetModrmReg ==> "+disasm.GetModrmReg());
				
				// Close frees the native instance and zeroes the handle, so no further calls
				// should follow.
				disasm.Close();
			}
		}
}
