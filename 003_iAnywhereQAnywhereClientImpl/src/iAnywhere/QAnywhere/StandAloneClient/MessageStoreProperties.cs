/*
 * Holds the reserved name under which a store keeps its maximum number of delivery attempts.
 */
namespace iAnywhere.QAnywhere.StandAloneClient
{
    /// <summary>
    /// Hard codeded built-in properties for message stores.  Allow other props.
    /// </summary>
    public class MessageStoreProperties
    {
	public const string MAX_DELIVERY_ATTEMPTS       = "ias_MaxDeliveryAttempts";  //Integer object
    }
}
