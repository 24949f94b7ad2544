/*
 * A cache array form that passes false as the base constructor's third argument.
 */
using System.ComponentModel;

namespace LANLETRA.HDT.Features.CacheArrayFeature
{
   [DesignerCategory( "Code" )]
   public class FrmCacheDataArray : FrmCacheArray
   {
      public FrmCacheDataArray(string featureName, CacheArrayController c) : base(featureName, c, false)
      {
      }
   }
}
