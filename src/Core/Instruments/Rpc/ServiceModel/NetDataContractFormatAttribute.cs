/*
 * Replaces WCF's message formatting for an operation on both client and service. The attribute
 * installs the same Formatter in each direction. The Formatter puts a BinaryFormatter-serialized
 * object array into the message body as a byte array: the request carries all parameters, and the
 * reply carries a one-element array holding the return value. Both ends therefore need the same
 * CLR types available.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace VALRELIO.Runtime.Messaging.Core.Instruments.Rpc.ServiceModel
{
    using Message = System.ServiceModel.Channels.Message;

    /// <summary>
    /// 以完整的CLR类型传递操作的参数和返回值：两端都用BinaryFormatter序列化，作为字节数组放在消息体中。
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class NetDataContractFormatAttribute : Attribute, IOperationBehavior
    {
        /// <summary>
        /// Left empty, as Validate is: only the formatter changes.
        /// </summary>
        public void AddBindingParameters(OperationDescription operationDescription, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyClientBehavior(OperationDescription operationDescription, ClientOperation clientOperation)
        {
            clientOperation.Formatter = new Formatter(operationDescription);
        }

        public void ApplyDispatchBehavior(OperationDescription operationDescription, DispatchOperation dispatchOperation)
        {
            dispatchOperation.Formatter = new Formatter(operationDescription);
        }

        public void Validate(OperationDescription operationDescription)
        {
        }

        private class Formatter : IClientMessageFormatter, IDispatchMessageFormatter
        {
            private readonly OperationDescription _operation;

            public Formatter(OperationDescription operation)
            {
                _operation = operation;
            }

            public Message SerializeRequest(MessageVersion messageVersion, object[] parameters)
            {
                // The action comes from the operation's first message description, the request;
                // SerializeReply uses the second.
                return Message.CreateMessage(messageVersion, _operation.Messages[0].Action, Serialize(parameters));
            }

            /// <summary>
            /// Copies the deserialized values into WCF's parameter array from index zero. The array
            /// sent must not be longer than that array, or CopyTo throws.
            /// </summary>
            public void DeserializeRequest(Message message, object[] parameters)
            {
                ((object[])Deserialize(message)).CopyTo(parameters, 0);
            }

            public Message SerializeReply(MessageVersion messageVersion, object[] parameters, object result)
            {
                return Message.CreateMessage(messageVersion, _operation.Messages[1].Action, Serialize(new[] { result }));
            }

            /// <summary>
            /// Only the return value travels; out or ref slots in the parameters array are not
            /// filled in.
            /// </summary>
            public object DeserializeReply(Message message, object[] parameters)
            {
                return ((object[])Deserialize(message))[0];
            }

            private static byte[] Serialize(object[] values)
            {
                // ToArray copies the bytes out before the stream is disposed.
                using (var stream = new MemoryStream())
                {
                    new BinaryFormatter().Serialize(stream, values);
                    return stream.ToArray();
                }
            }

            private static object Deserialize(Message message)
            {
                // GetBody reads the message body, which a WCF message allows only once.
                using (var stream = new MemoryStream(message.GetBody<byte[]>()))
                {
                    return new BinaryFormatter().Deserialize(stream);
                }
            }
        }
    }
}
