/*
 * Holds a license reply as strings only, so expirationDate and dayToEnd must be parsed before date
 * or number use.
 */
using System;

namespace CommonM.Models
{
    public class ResponseFromLicensePost
    {
       
            public String version;
            public String status;
            public String license;
            public String expirationDate;
            public String applicationName;
            public String dayToEnd;
       
    }
}
