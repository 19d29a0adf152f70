/*
 * Captures a serializable snapshot of device, user and product details, with value equality and an
 * MD5 fingerprint. Apart from deserialization, instances come from Create, which reads each value
 * from Platform, User and Product at call time, so later device changes do not show in an existing
 * snapshot. Equals and GetHashCode cover all fourteen fields, while GetHash covers only the subset
 * that GetContent joins.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Security.Cryptography;
using System.Text;
using ZaldeLix.CoreEnvironment;
using UnityEngine;

namespace ZaldeLix.CoreEnvironment
{
	[System.Diagnostics.CodeAnalysis.SuppressMessage ("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
	[Serializable]
	public class EnvironmentInfo : IEquatable<EnvironmentInfo>
	{
		/// <summary>
		/// SerializeField lets Unity serialization write and restore these private fields, and the
		/// properties below expose them read-only.
		/// </summary>
		[SerializeField]
		private string platformIdentifier;

		[SerializeField]
		private string deviceIdentifier;

		[SerializeField]
		private string operatingSystem;

		[SerializeField]
		private string systemLanguage;

		[SerializeField]
		private string deviceModel;

		[SerializeField]
		private string processor;

		[SerializeField]
		private string ram;

		[SerializeField]
		private string graphicsDevice;

		[SerializeField]
		private string resolution;

		[SerializeField]
		private string userIdentifier;

		[SerializeField]
		private string productName;

		[SerializeField]
		private string buildGuid;

		[SerializeField]
		private string productVersion;

		[SerializeField]
		private string unityVersion;

		public string PlatformIdentifier
		{
			get { return platformIdentifier; }
		}

		public string DeviceIdentifier
		{
			get { return deviceIdentifier; }
		}

		public string OperatingSystem
		{
			get { return operatingSystem; }
		}

		public string SystemLanguage
		{
			get { return systemLanguage; }
		}

		public string DeviceModel
		{
			get { return deviceModel; }
		}

		public string Processor
		{
			get { return processor; }
		}

		public string Ram
		{
			get { return ram; }
		}

		public string GraphicsDevice
		{
			get { return graphicsDevice; }
		}

		public string Resolution
		{
			get { return resolution; }
		}

		public string UserIdentifier
		{
			get { return userIdentifier; }
		}

		public string ProductName
		{
			get { return productName; }
		}

		public string BuildGuid
		{
			get { return buildGuid; }
		}

		public string ProductVersion
		{
			get { return productVersion; }
		}

		public string UnityVersion
		{
			get { return unityVersion; }
		}
		
		/// <summary>
		/// The constructor is private, so code builds instances through Create. Its parameters map
		/// one-to-one onto the fields in declaration order.
		/// </summary>
		private EnvironmentInfo (string platformIdentifier, string deviceIdentifier, string operatingSystem, string systemLanguage, string deviceModel, string processor, string ram, string graphicsDevice, string resolution, string userIdentifier, string productName, string buildGuid, string productVersion, string unityVersion)
		{
			this.platformIdentifier = platformIdentifier;
			this.deviceIdentifier = deviceIdentifier;
			this.operatingSystem = operatingSystem;
			this.systemLanguage = systemLanguage;
			this.deviceModel = deviceModel;
			this.processor = processor;
			this.ram = ram;
			this.graphicsDevice = graphicsDevice;
			this.resolution = resolution;
			this.userIdentifier = userIdentifier;
			this.productName = productName;
			this.buildGuid = buildGuid;
			this.productVersion = productVersion;
			this.unityVersion = unityVersion;
		}

		/// <summary>
		/// Hashes the UTF-8 bytes of GetContent with MD5 and formats the 16-byte digest with
		/// BitConverter. The result is 32 uppercase hex digits in pairs joined by hyphens, 47
		/// characters in all. Snapshots that differ only in language, resolution or build GUID
		/// yield the same hash.
		/// </summary>
		public string GetHash ()
		{
			byte[] bytes;
			using (MD5 signer = MD5.Create())
			{
				signer.Initialize ();
				bytes = signer.ComputeHash (Encoding.UTF8.GetBytes (GetContent ()));
			}

			return BitConverter.ToString (bytes);
		}

		/// <summary>
		/// Joins eleven of the fields with single spaces. systemLanguage, resolution and buildGuid
		/// are left out, so GetHash does not change when only those differ. A null field appends
		/// nothing, but its separator still appears.
		/// </summary>
		private string GetContent ()
		{
			StringBuilder builder = new StringBuilder ();
			builder.Append (platformIdentifier);
			builder.Append (" ");
			builder.Append (deviceIdentifier);
			builder.Append (" ");
			builder.Append (operatingSystem);
			builder.Append (" ");
			builder.Append (deviceModel);
			builder.Append (" ");
			builder.Append (processor);
			builder.Append (" ");
			builder.Append (ram);
			builder.Append (" ");
			builder.Append (graphicsDevice);
			builder.Append (" ");
			builder.Append (userIdentifier);
			builder.Append (" ");
			builder.Append (productName);
			builder.Append (" ");
			builder.Append (productVersion);
			builder.Append (" ");
			builder.Append (unityVersion);
			return builder.ToString ();
		}

		/// <summary>
		/// Takes a fresh reading from Platform, User and Product on every call; nothing is cached
		/// here.
		/// </summary>
		public static EnvironmentInfo Create ()
		{
			return new EnvironmentInfo (Platform.PlatformIdentifier, Platform.DeviceIdentifier, Platform.OperatingSystem, Platform.SystemLanguage, Platform.DeviceModel, Platform.Processor, Platform.Ram, Platform.GraphicsDevice, Platform.Resolution, User.UserIdentifier, Product.ProductName, Product.BuildGuid, Product.ProductVersion, Product.UnityVersion);
		}

		public bool Equals (EnvironmentInfo other)
		{
			return Equals (this, other);
		}

		/// <summary>
		/// Two references are equal when they are the same object, including both null. Otherwise
		/// both must be non-null and every field must match by ordinal string comparison, and the
		/// &amp;&amp; chain stops at the first field that differs.
		/// </summary>
		[SuppressMessage ("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
		private static bool Equals (EnvironmentInfo a, EnvironmentInfo b)
        {
			return ReferenceEquals(a, b) ||
				!ReferenceEquals(a, null) && !ReferenceEquals(b, null) &&
				a.platformIdentifier == b.platformIdentifier &&
				a.deviceIdentifier == b.deviceIdentifier &&
				a.operatingSystem == b.operatingSystem &&
				a.systemLanguage == b.systemLanguage &&
				a.deviceModel == b.deviceModel &&
                a.processor == b.processor &&
				a.ram == b.ram &&
				a.graphicsDevice == b.graphicsDevice &&
				a.resolution == b.resolution &&
				a.userIdentifier == b.userIdentifier &&
				a.productName == b.productName &&
				a.buildGuid == b.buildGuid &&
				a.productVersion == b.productVersion &&
				a.unityVersion == b.unityVersion;
		}
		
		/// <summary>
		/// An object that is not an EnvironmentInfo becomes null through the as cast, so it
		/// compares unequal to this instance.
		/// </summary>
		public override bool Equals (object obj)
		{
			return Equals (this, obj as EnvironmentInfo);
		}
		
		/// <summary>
		/// XORs the hash codes of all fourteen fields, so it agrees with Equals. Every field must
		/// be non-null here, because GetHashCode is called on each string directly.
		/// </summary>
		public override int GetHashCode ()
		{
			return platformIdentifier.GetHashCode() ^
					deviceIdentifier.GetHashCode() ^
					operatingSystem.GetHashCode() ^
					systemLanguage.GetHashCode() ^
					deviceModel.GetHashCode() ^
					processor.GetHashCode() ^
					ram.GetHashCode() ^
					graphicsDevice.GetHashCode() ^
					resolution.GetHashCode() ^
					userIdentifier.GetHashCode() ^
					productName.GetHashCode() ^
					buildGuid.GetHashCode() ^
					productVersion.GetHashCode() ^
					unityVersion.GetHashCode();
		}
	}
}
