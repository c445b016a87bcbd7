/*
 * Shorthands over the socket event context: read the first argument, and acknowledge with a single
 * object wrapped in an array. SocketResponse builds the {success, data} and {success: false,
 * message} envelopes that replies use.
 */
using System.Threading.Tasks;
using SocketIOClient;

namespace RalsaNex.Utils;

public static class Extensions
{
    public static bool IsNullOrEmpty(this string value) => string.IsNullOrEmpty(value);

    public static T GetValue<T>(this IEventContext context) => context.GetValue<T>(0);

    public static Task SendAckDataAsync(this IEventContext context, object data) => context.SendAckDataAsync(new[] { data });
}

public static class SocketResponse
{
    public static object success(object data) => new { success = true, data };

    public static object error(string message) => new { success = false, message };
}
