/*
 * Handles a socket event by saving the prototype sent as the event's first argument and
 * acknowledging it with a success reply carrying an empty object.
 */
using DynaConnect.JalvovikIO.Requests.Prototypes;
using RalsaNex.Utils;
using Newtonsoft.Json.Linq;
using SocketIOClient;
using System;
using System.Threading.Tasks;

namespace RalsaNex.SocketFunctions
{
    class PrototypeFunctions
    {
        internal static async Task create(IEventContext response)
        {
            try
            {
                await Helper.SavePrototypeFrom(response.GetValue<PrototypeSocketDTO>(0));
                await response.SendAckDataAsync(SocketResponse.success(new JObject()));
            }
            catch (Exception e)
            {
                // If reading, saving or the success ack throws, the caller gets an error ack with
                // the exception message instead.
                await response.SendAckDataAsync(SocketResponse.error(e.Message));
            }
        }

    }
}
