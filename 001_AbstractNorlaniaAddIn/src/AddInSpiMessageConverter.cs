/*
 * Converts AddInSpiMessage objects to and from the dictionaries that JavaScriptSerializer works
 * with, once the converter is registered with a serializer. Serialize writes the operation,
 * reference, argument list and status, adds the message text and version only when they are set,
 * and turns DateTime arguments into formatted strings. Deserialize rebuilds the message and uses
 * the operation number to find a MethodInfo in the map given to the constructor, then converts
 * each JSON argument to that method's parameter type. Both directions wrap any failure in an
 * ArgumentException that carries the input.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web.Script.Serialization;

namespace AbstractNorlaniaAddIn
{
    class AddInSpiMessageConverter : JavaScriptConverter
    {
        /// <summary>
        /// Maps operation numbers to the methods whose parameter types drive argument conversion in
        /// Deserialize; if it is null, every message that carries arguments fails to deserialize.
        /// </summary>
        private readonly Dictionary<int, MethodInfo> dictionary;

        public AddInSpiMessageConverter(Dictionary<int, MethodInfo> dictionary)
        {
            this.dictionary = dictionary;
        }

        public override IEnumerable<Type> SupportedTypes
        {
            get { return Enumerable.Repeat<Type>(typeof(AddInSpiMessage), 1); }
        }

        public override IDictionary<string, object> Serialize(object obj, JavaScriptSerializer serializer)
        {
            try
            {
                IDictionary<string, object> result = new Dictionary<string, object>();
                // If obj is not an AddInSpiMessage this gives null, so the next line throws and
                // the catch reports it as an ArgumentException.
                AddInSpiMessage message = obj as AddInSpiMessage;
                result[StringTable.Get(4716)] = message.op;
                result[StringTable.Get(4724)] = message.refNo;
                // The argument list is always written, and it is empty when args is null or has no
                // elements.
                ArrayList argsList = new ArrayList();
                if (message.args != null && message.args.Length > 0)
                {
                    for (int i = 0; i < message.args.Length; i++)
                    {
                        object arg = message.args[i];
                        if (arg is DateTime)
                        {
                            DateTime dt = (DateTime)arg;
                            // Sentinel dates recognized by IsEmpty are written as JSON null, and
                            // other dates as strings from ToJsonDate.
                            string jsonDate = dt.IsEmpty() ? null : dt.ToJsonDate();
                            argsList.Add(jsonDate);
                        }
                        else
                        {
                            argsList.Add(arg);
                        }
                    }
                }
                result[StringTable.Get(4734)] = argsList;
                result[StringTable.Get(4746)] = message.status;
                // Text and version keys are left out when null, while op, refNo, args and status
                // are always present.
                if (message.message != null)
                {
                    result[StringTable.Get(4762)] = message.message;
                }
                if (message.version != null)
                {
                    result[StringTable.Get(4780)] = message.version;
                }
                return result;
            }
            catch (Exception ex)
            {
                throw new ArgumentException(StringTable.Get(4798) + obj,
                                            ex);
            }
        }

        public override object Deserialize(IDictionary<string, object> dictionary, Type type,
                                           JavaScriptSerializer serializer)
        {
            try
            {
                AddInSpiMessage message = new AddInSpiMessage();
                // The operation key is required: if it is missing, the indexer throws and the
                // catch turns that into an ArgumentException. The other string fields become null
                // when absent.
                message.op = serializer.ConvertToType<int>(dictionary[StringTable.Get(4716)]);
                message.refNo = dictionary.ContainsKey(StringTable.Get(4724))
                                    ? serializer.ConvertToType<String>(dictionary[StringTable.Get(4724)])
                                    : null;
                message.status = dictionary.ContainsKey(StringTable.Get(4746))
                                    ? serializer.ConvertToType<String>(dictionary[StringTable.Get(4746)])
                                    : null;
                message.message = dictionary.ContainsKey(StringTable.Get(4762))
                                      ? serializer.ConvertToType<String>(dictionary[StringTable.Get(4762)])
                                      : null;
                message.version = dictionary.ContainsKey(StringTable.Get(4780))
                                      ? serializer.ConvertToType<String>(dictionary[StringTable.Get(4780)])
                                      : null;

                if (dictionary.ContainsKey(StringTable.Get(4734)))
                {
                    // JavaScriptSerializer gives JSON arrays as ArrayList; a value that is not an
                    // array makes this cast throw.
                    ArrayList argsList = (ArrayList)dictionary[StringTable.Get(4734)];
                    if (argsList != null)
                    {
                        MethodInfo method = null;
                        if (this.dictionary != null)
                        {
                            // this.dictionary is the operation map, not the dictionary parameter
                            // that holds the JSON fields.
                            this.dictionary.TryGetValue(message.op, out method);
                        }
                        if (method == null)
                        {
                            throw new Exception(StringTable.Get(4828)
                                                + message.op);
                        }
                        ParameterInfo[] parameters = method.GetParameters();
                        // args is sized by the method signature, not the JSON. With three
                        // parameters and two JSON values, the third slot stays null; with four
                        // JSON values, the fourth is ignored.
                        message.args = new Object[parameters.Length];
                        for (int i = 0; i < argsList.Count && i < parameters.Length; i++)
                        {
                            if (parameters[i].ParameterType == typeof(DateTime))
                            {
                                String date = serializer.ConvertToType<String>(argsList[i]);
                                // A null or empty date string becomes new DateTime(), which equals
                                // EMPTY_DATE and so goes back out as null through Serialize.
                                message.args[i] = !string.IsNullOrEmpty(date) ? date.FromJsonDate() : new DateTime();
                            }
                            else
                            {
                                message.args[i] = serializer.ConvertToType(argsList[i], parameters[i].ParameterType);
                            }
                        }
                    }
                }
                return message;
            }
            catch (Exception ex)
            {
                throw new ArgumentException(StringTable.Get(4902)
                                            + dictionary,
                                            ex);
            }
        }
    }

}
