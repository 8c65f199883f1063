/*
 * A list of handlers whose Broadcast starts each handler's Send without awaiting any of them.
 */
using System.Collections.Generic;

namespace ZenvaFen.Communication
{
    public class ConnectionHandlerCollection : List<ConnectionHandler>
    {
        public void Broadcast(string message)
        {
            foreach (var item in this)
                item.Send(message);
        }
    }
}
