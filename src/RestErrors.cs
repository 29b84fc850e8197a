/*
 * Declares the shapes of REST replies that carry an error together with one payload, each in two
 * forms. One form holds plain strings or string lists and is marked for data-contract
 * serialization. The other holds the typed WinError and domain objects. The member names match
 * across each pair, and the target password pair adds its own TargetIDPassword payload type.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace NORLEVEL
{
    // ********************************************************************************************
    // REST STRING OBJECTS BOOT CONFIG STRINGS
    // ********************************************************************************************
	[DataContract]
	public class DeserializeRestErrorBootConfigList
	{
		/// <summary>
		/// Because the class carries DataContract, only members marked DataMember take part in
		/// data-contract serialization, so the error stays raw text here instead of a WinError.
		/// </summary>
		[DataMember]
		public string error { get; set; }
		[DataMember]
		public List<string> boot_config_instances{ get; set; }
	}
    
	/// <summary>
	/// This is the typed twin of the list class above, with the same member names, but the error is
	/// a WinError and each instance is a BootConfigEmumerate instead of a string.
	/// </summary>
	public class DeserializeRestErrorBootConfig
	{
		public WinError error{ get; set; }
		public List<BootConfigEmumerate> boot_config_instances{ get; set; }
	}
 
    // ********************************************************************************************
    // REST STRING OBJECTS TEXT CONNECT CONFIG STRINGS
    // ********************************************************************************************
	[DataContract]
	public class DeserializeRestErrorTextConnectStrings
	{
		[DataMember]
		public string error { get; set; }
		[DataMember]
		public string text_connect{ get; set; }
	}
    
	public class DeserializeRestErrorTextConnect
	{
        public WinError error { get; set; }
		public TextRedirectionConnect text_connect{ get; set; }
	}
 
    // ********************************************************************************************
    // REST STRING OBJECTS BOOT TEXT IMAGE CONFIG STRINGS
    // ********************************************************************************************
	[DataContract]
	public class DeserializeRestErrorBootTextImageStrings
	{
		[DataMember]
		public string error { get; set; }
		[DataMember]
		public string btiConfig{ get; set; }
	}
    
	public class DeserializeRestErrorBootTextImage
	{
		public WinError error{ get; set; }
		public BootToImageConfiguration btiConfig{ get; set; }
	}
 
    // ********************************************************************************************
    // REST STRING OBJECTS IMAGES CONFIG STRINGS
    // ********************************************************************************************
	[DataContract]
	public class DeserializeRestErrorImagesList
	{
		[DataMember]
		public string error { get; set; }
		[DataMember]
		public List<string> images{ get; set; }
	}
    
	public class DeserializeRestErrorImages
	{
		public WinError error{ get; set; }
		public List<DeployImage> images{ get; set; }
	}

   
    // ********************************************************************************************
    // REST STRING OBJECTS TARGET PASSWORD
    // ********************************************************************************************
	public class TargetIDPassword: JsonOutputClass
	{
		/// <summary>
		/// These are public fields rather than the properties used elsewhere, and both stay null
		/// until assigned.
		/// </summary>
		public string TargetID;
		public string Password;
	}
    
	public class DeserializeRestErrorTargetPassword
	{
		public WinError error{ get; set; }
		public TargetIDPassword targetIDPassword{ get; set; }
	}
   
	public class DeserializeRestErrorTargetPasswordStrings
	{
		[DataMember]
		public string error { get; set; }
		/// <summary>
		/// The whole target ID and password payload is kept as one string here, matched by name to
		/// targetIDPassword in the typed class above.
		/// </summary>
		[DataMember]
		public string targetIDPassword{ get; set; }
	}
}
