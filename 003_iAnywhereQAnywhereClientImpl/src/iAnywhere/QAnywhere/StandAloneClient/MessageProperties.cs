/*
 * Defines the reserved property names that messages carry alongside user-defined properties. Every
 * name starts with ias_, and the trailing comments give the value type stored under each name. The
 * class holds only constants, and its private constructor stops anyone from creating an instance.
 */
namespace iAnywhere.QAnywhere.StandAloneClient
{
    using System;

    /// <summary>
    /// Hard codeded built-in properties for messages.  Allow other props.
    /// </summary>
    public class MessageProperties
    {
	/* Used for INTERNAL code in OOB message type */
	public const string MSG_TYPE			   = "ias_MessageType";    //String
	/// <summary>
	/// Internal, so only code in this assembly can use the compression name, unlike the public
	/// names around it.
	/// </summary>
	internal const string COMPRESSED               = "ias_Compressed";       //String
	
	public const string ADAPTERS                   = "ias_Adapters";         //String
	public const string RASNAMES                   = "ias_RASNames";         //String
	public const string ADAPTER                    = "ias_Network.Adapter";  //String
	public const string RAS                        = "ias_Network.RAS";      //String
	public const string IP                         = "ias_Network.IP";       //int
	public const string MAC                        = "ias_Network.MAC";      //String
	public const string NETWORK_STATUS             = "ias_NetworkStatus";      //0 = NETWORK_DOWN / 1 = NETWORK_UP
	public const string ORIGINATOR                 = "ias_Originator";       //String
	public const string DELIVERY_COUNT             = "ias_DeliveryCount";    //int

	public const string STATUS                     = "ias_Status";           //Status
	public const string STATUS_TIME                = "ias_StatusTime";       //long

	/// <summary>
	/// Unlike the single values above, this property holds a whole array of results.
	/// </summary>
	public const string TRANSMISSION_STATUS        = "ias_TransmissionStatus"; //Array of TransmissionResult

	/// <summary>
	/// This class should never be instantiated.
	/// </summary>
        private MessageProperties()
	{
	}
    }
}
