/*
 * Config holder for the push service's app id and Google project number.
 */
using Newtonsoft.Json;
using Meldania.Engine;

namespace Meldania.PushNotification
{
    [ConfigAttribute]
    public class OneSignalConfig
    {
        public string oneSigAppId;
        public string googleProjNumber;
    }

}
