/*
 * Describes a device's identity as read from the host id endpoint: make, model, firmware and board
 * details and MAC address, each a serialized data member, with a fixed path and a null query.
 */
using System;
using System.Runtime.Serialization;

namespace gc_commons.HttpModels.Flex {
    //==================================================================================
    public class Id : GettableModel
    {
        /// <summary>
        /// The path is constant, so unlike the send model this request cannot be retargeted.
        /// </summary>
        protected override String PATH { get { return "/api/host/id"; } }
        protected override String QUERY { get { return null; } }
        
        
        [DataMember]
        public String Make { get; set; }
        [DataMember]
        public String Model { get; set; }
        [DataMember]
        public String FirmwareVersion { get; set; }
        [DataMember]
        public int BoardVersion { get; set; }
        [DataMember]
        public String Firmware { get; set; }
        [DataMember]
        public String Board { get; set; }
        [DataMember]
        public String MACaddress { get; set; }       
    }
}
