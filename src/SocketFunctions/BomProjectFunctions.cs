/*
 * Handles a socket event that carries a BOM project. The payload is read as a BomProjectSocketDTO
 * and passed to Helper.SaveBomProjectFrom. The caller gets an empty success acknowledgement, or an
 * error acknowledgement with the exception message.
 */
using System;
using System.Threading.Tasks;
using DynaConnect.JalvovikIO;
using DynaConnect.JalvovikIO.Requests.BomProjects;
using RalsaNex.Utils;
using SocketIOClient;

namespace RalsaNex.SocketFunctions
{
    class BomProjectFunctions
    {
        internal static async Task create(IEventContext response)
        {
            try
            {
                var socketRequest = response.GetValue<BomProjectSocketDTO>();
                await Helper.SaveBomProjectFrom(socketRequest);
                await response.SendAckDataAsync(SocketResponse.success(new { }));
            }
            catch (Exception ex)
            {

                await response.SendAckDataAsync(SocketResponse.error(ex.Message));
            }
        }
    }
}
