using System.Collections.Generic;
using System.Linq;

namespace JALRAVIO.Core
{
    /// <summary>
    /// The latest messages for the screen, safe to add to from several threads.
    /// </summary>
    public class Msg
    {
        const int MaxCount = 1000;
        private readonly Queue<string> messages = new Queue<string>();

        public void Add(string msg)
        {
            lock (messages)
            {
                messages.Enqueue(msg);
                if (messages.Count > MaxCount)
                {
                    messages.Dequeue();
                }
            }
        }

        public List<string> GetMessages()
        {
            lock (messages)
            {
                return messages.ToList();
            }
        }
    }
}
