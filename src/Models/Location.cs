/*
 * Pairs a Country with the list of servers offered there.
 */
using System.Collections.Generic;


namespace CalmeRel.Models
{
    public class Location
    {
        public Country Country { get; set; }

        public List<IServer> Servers { get; set; }

    }
}
