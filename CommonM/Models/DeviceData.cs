/*
 * Groups app, device, tax number, message and contact data as public snake_case fields, which
 * name-based serializers write under exactly these names.
 */
namespace CommonM.Models
{
    public class DeviceData
    {
            public string app_id;
            public string device_id;
            public string app_ver;
            public string nip;
            public string fv;
            public string user_message;
            public string message_type;
            public string email;
            public string company;
            public string tel;
        
    }
}
