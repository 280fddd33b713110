namespace DalvoLio.Properties {
	/// <summary>
	/// Strongly-typed resource class for Properties\Resources.resx: the dataset version and the three chimes.
	/// </summary>
	internal class Resources {
		private static global::System.Resources.ResourceManager resourceMan;

		internal static global::System.Resources.ResourceManager ResourceManager {
			get {
				if (resourceMan == null) {
					resourceMan = new global::System.Resources.ResourceManager("DalvoLio.Properties.Resources", typeof(Resources).Assembly);
				}
				return resourceMan;
			}
		}

		/// <summary>
		/// Version written in the first line of every saved timer and preset, e.g. "DalvoLio v1.41".
		/// </summary>
		internal static string Version {
			get { return ResourceManager.GetString("Version"); }
		}

		/// <summary>
		/// 第１鈴: one strike.
		/// </summary>
		internal static global::System.IO.UnmanagedMemoryStream firstbell {
			get { return ResourceManager.GetStream("firstbell"); }
		}

		/// <summary>
		/// 第２鈴: two strikes.
		/// </summary>
		internal static global::System.IO.UnmanagedMemoryStream secondbell {
			get { return ResourceManager.GetStream("secondbell"); }
		}

		/// <summary>
		/// 第３鈴: three strikes.
		/// </summary>
		internal static global::System.IO.UnmanagedMemoryStream thirdbell {
			get { return ResourceManager.GetStream("thirdbell"); }
		}
	}
}
