#pragma warning disable 1591

namespace Elvinia.Tickets {
	
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.1.0.5")]
	public partial class Resource {
		
		static Resource() {
			global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}
		
		public partial class Id {
			
			// aapt resource value: 0x7F080000
			public const int BottomIndicator = 2131230720;
			
			// aapt resource value: 0x7F080001
			public const int exo_close = 2131230721;
			
			// aapt resource value: 0x7F080002
			public const int exo_progress = 2131230722;
			
			// aapt resource value: 0x7F080003
			public const int player_view = 2131230723;
			
			// aapt resource value: 0x7F080004
			public const int TabIcon = 2131230724;
			
			static Id() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Id() {
			}
		}
		
		public partial class Layout {
			
			// aapt resource value: 0x7F0B0000
			public const int ActivityAdVideoPlayer = 2131427328;
			
			// aapt resource value: 0x7F0B0001
			public const int BottomTabbedPageTab = 2131427329;
			
			static Layout() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Layout() {
			}
		}
		
		public partial class Style {
			
			// aapt resource value: 0x7F0E0000
			public const int MainTheme = 2131623936;
			
			static Style() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Style() {
			}
		}
	}
}
#pragma warning restore 1591
