/*
 * Describes a storage by id and name, with its supported method names and read and write flags.
 */
using System;
using System.Collections.Generic;

namespace CommonM.Models
{
    public class Storage
    {
        public string storage_id;
        public string name;
        public List<string> methods;
        public Boolean read;
        public Boolean write;
    }
}
