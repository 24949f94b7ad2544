/*
 * A non-paged mode built on a NoPage table that stands for having no valid translation: asking it
 * for a physical address always throws PageTableException.
 */
using System;
using LANLETRA.HDT.Functions.PCB;


namespace LANLETRA.HDT.Functions.OperatingMode
{
	public class InvalidPageTranslation : NonPagedMode
	{
		public InvalidPageTranslation ( ) : base ( new NoPage ( ), null, null, "No page table translation" ) { }

		public override UInt64 GetPhysicalAddress ( Core core, UInt64 virtualAddress )
		{
			throw new PageTableException( "Invalid Page Table Translation" );
		}
	}
}
