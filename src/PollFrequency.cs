/*
 * Entity for a polling-frequency lookup row, with its title and the services that use it; the
 * collection starts as an empty set.
 */
using System.Collections.Generic;

namespace Lannera.Afx.Services
{
    public class PollFrequency
    {
        public PollFrequency()
        {
            Services = new HashSet<Service>();
        }

        public short PollFrequencyID { get; set; }
        public string Title { get; set; }

        public virtual ICollection<Service> Services { get; set; }
    }
}
