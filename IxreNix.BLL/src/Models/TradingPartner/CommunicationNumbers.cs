/*
 * Pairs a communication number's type with its name, both kept as plain text.
 */
using System;

namespace IxreNix.BLL.Models.TradingPartner
{
    public class CommunicationNumbers
    {
        public string Type { get; set; }
        public string Name { get; set; }
    }
}
