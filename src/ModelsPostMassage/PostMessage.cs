/*
 * Serializable request body for a support or report message; ToString renders its public fields as
 * indented JSON through Unity's JsonUtility.
 */
using System;
using UnityEngine;

namespace ModelsPostMassage
{
    [Serializable]
    public class PostMessage
    {
        public string email;
        public string message;
        public string username;
        public int contact_category_id;
        public int report_category_id;

        public string clientVersion;
        public string platform;
        public string device;

        public override string ToString()
        {
            return JsonUtility.ToJson(this, true);
        }
    }
}
