/*
 * A cache array form that passes true as the base constructor's third argument.
 */
using System.ComponentModel;

namespace LANLETRA.HDT.Features.CacheArrayFeature
{
   [DesignerCategory( "Code" )]
   public class FrmCacheSubFields : FrmCacheArray
   {
      public FrmCacheSubFields(string featureName, CacheArrayController c) : base(featureName, c, true)
      {
      }
   }
}
