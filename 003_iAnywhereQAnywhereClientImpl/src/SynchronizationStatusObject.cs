/*
 * Carries a single Ml_user value, stored in agentId, and exposes it by name through GetVal and
 * SetVal. Any other key reads as null and is ignored on write.
 */
using iAnywhere.Data.UltraLite;

namespace iAnywhere.QAnywhere.ClientImpl
{
    internal class SynchronizationStatusObject : BaseObj
    {
        private string agentId;
        
        public object GetVal(string key)
        {
            if (key == "Ml_user")
            {
                return Ml_user;
            }
            else
            {
                return null;
            }
        }

        public void SetVal(string key, object val)
        {
            if ((key == "Ml_user"))
            {
                // A non-string value throws InvalidCastException; null is stored as is.
                Ml_user = (string)val;
            }
        }

        public string Ml_user
        {
            get { return agentId; }
            set { agentId = value; }
        }
    }
}
