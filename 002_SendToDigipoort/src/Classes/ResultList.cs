/*
 * Holds one result record as settable string properties, including separate error code, error
 * description and timestamp fields, with no logic or validation.
 */
using System;

namespace SendToDigipoort.Classes
{
    class ResultList
    {
        public string Nummer { get; set; }
        public string Type { get; set; }
        public string Kenmerk { get; set; }
        public string Code { get; set; }
        public string Details { get; set; }


        public string Errordescription { get; set; }
        public string Errorcode { get; set; }
        public string Description { get; set; }
        public string Timestamp { get; set; }
    }
}
