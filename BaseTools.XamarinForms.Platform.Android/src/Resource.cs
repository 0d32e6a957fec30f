using Android.Runtime;
using Java.Lang;

namespace BaseTools.XamarinForms.Platform {
  public partial class Resource {

    public partial class Styleable {

      /// <summary>
      /// Private constructor so that this nested resource holder is never instantiated.
      /// </summary>
      private Styleable() {
      }
    }

    /// <summary>
    /// Resource ids for files under the xml resource folder; aapt writes each value and the comment
    /// above it records the same id in hex.
    /// </summary>
    public class Xml {

      // aapt resource value: 0x7F100000
      public static int image_share_filepaths = 2131755008;

      // aapt resource value: 0x7F100001
      public static int standalone_badge = 2131755009;

      // aapt resource value: 0x7F100002
      public static int standalone_badge_gravity_bottom_end = 2131755010;

      // aapt resource value: 0x7F100003
      public static int standalone_badge_gravity_bottom_start = 2131755011;

      // aapt resource value: 0x7F100004
      public static int standalone_badge_gravity_top_start = 2131755012;

      // aapt resource value: 0x7F100005
      public static int standalone_badge_offset = 2131755013;
      
      /// <summary>
      /// Runs before the first read of any id in this class, so the ids are refreshed from the
      /// runtime's resource id table.
      /// </summary>
      static Xml() {
        global::Android.Runtime.ResourceIdManager.UpdateIdValues();
      }
      
      /// <summary>
      /// Private constructor so that this holder is only used through its static fields.
      /// </summary>
      private Xml() {
      }
    }
  }
}
