/*
 * Converts AddInSpiMessage objects to and from JSON with JavaScriptSerializer. Each call creates a
 * new serializer that carries an AddInSpiMessageConverter built from the given event-handler
 * method map.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Web.Script.Serialization;
namespace AbstractNorlaniaAddIn
{
    public static class JsonUtil
    {
        /// <summary>
        /// Maximum JSON length in characters, 2^30. It is a mutable static that is read on every
        /// call, so changing it affects later encodes and decodes.
        /// </summary>
        public static int MAX_LENGTH = 1073741824;

        public static string Encode(Dictionary<int, MethodInfo> eventHandlerMethods, AddInSpiMessage o)
        {
            JavaScriptSerializer javaScriptSerializer = new JavaScriptSerializer
            {
                MaxJsonLength = MAX_LENGTH
            };
            javaScriptSerializer.RegisterConverters(new JavaScriptConverter[] { new AddInSpiMessageConverter(eventHandlerMethods) });
            return javaScriptSerializer.Serialize(o);
        }

        public static AddInSpiMessage Decode(Dictionary<int, MethodInfo> eventHandlerMethods, string json)
        {
            JavaScriptSerializer javaScriptSerializer = new JavaScriptSerializer
            {
                MaxJsonLength = MAX_LENGTH
            };
            javaScriptSerializer.RegisterConverters(new JavaScriptConverter[] { new AddInSpiMessageConverter(eventHandlerMethods) });
            return javaScriptSerializer.Deserialize<AddInSpiMessage>(json);
        }
    }
}
