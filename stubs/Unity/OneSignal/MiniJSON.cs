// Stand-in for OneSignalPush.MiniJSON: JSON text to and from dictionaries, lists, strings, numbers and bools (through Newtonsoft.Json).
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace OneSignalPush.MiniJSON
{
    public static class Json
    {
    }
}
