/*
 * Holds the fields of an IR send request as serialized data members, together with the endpoint
 * path it is posted to, which starts at IR port 1 and can be retargeted with setIrPort.
 */
using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;


namespace gc_commons.HttpModels.Flex
{
    //==================================================================================
    // POST ENDPOINT
    [DataContract]
    public class Code : PostableModel
    {
        /// <summary>
        /// Mutable so setIrPort can change the target; PATH reads it each time, so the port must be
        /// set before the request is built.
        /// </summary>
        private String path = "/api/v1/irports/1/sendir";
        
        protected override String PATH { get { return this.path; } }
        protected override String QUERY { get { return null; } }


        [DataMember]
        public int frequency { get; set; }

        [DataMember]
        public String irCode { get; set; }

        [DataMember]
        public String preamble { get; set; }

        [DataMember]
        public int repeat { get; set; }




        public void setIrPort(int irport)
        {
            // Builds the path with no range check; irport 3 gives /api/v1/irports/3/sendir.
            this.path = "/api/v1/irports/" + irport +"/sendir";
        }
    }
}
