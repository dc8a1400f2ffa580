/*
 * Common base for IR learners. A caller connects to a Device, starts learning with a Callback, and
 * stops learning before disconnecting. Version, Device and ModuleNum hold what the subclass read
 * from the hardware. trimResponseBetween is a helper for pulling a field out of a reply.
 */
using gc_commons.Devices;
using System;
using System.Linq;

namespace gc_commons.Learners
{
    public abstract class Learner
    {
        /// <summary>
        /// This delegate receives each learned code as a string.
        /// </summary>
        public delegate void Callback(string code);
        
        public string Version { get; set; }
        public string Device { get; set; }
        public int ModuleNum { get; set; }

        protected Device ConnectedTo;

        /// <summary>
        /// StartLearn stores the callback here, and the subclass's background loop invokes it.
        /// </summary>
        protected Callback CodeLearnCallback;
        
        public abstract bool Connect(Device device);
        public abstract bool Disconnect();
        public abstract bool StartLearn(Callback callback);
        public abstract void StopLearn();

        /// <summary>
        /// Returns the text between the first start marker and the first end marker after it, or
        /// null if either is missing. For example, "ver,1.0\r" with "ver," and "\r" gives "1.0".
        /// </summary>
        protected string trimResponseBetween(string response, string start, string end)
        {
            if (response.Contains(start))
            {
                response = response.Substring(response.IndexOf(start) + start.Length);
                if (response.Contains(end))
                {
                    return response.Substring(0, response.IndexOf(end));
                }
                else
                    return null;
            }
            else return null;
        }
    }
}
