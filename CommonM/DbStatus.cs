/*
 * Defines stored-state codes for an object: 0 ObjectNotExist, 1 ObjectAddToFile, 2
 * ObjectAddToSubiekt.
 */
using CommonM.Models;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace CommonM
{
    public enum DbStatus
    {
        ObjectNotExist = 0,
        ObjectAddToFile = 1,
        ObjectAddToSubiekt = 2
    }
}
