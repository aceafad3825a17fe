/*
 * Serializable calendar entry holding days, name, reward, bonus and completed flag.
 */
using System;

namespace CalendarResponse
{
    [Serializable]
    public class Calendar
    {
        public int days;
        public string name;
        public int reward;
        public int bonus;
        public bool completed;
    }
}
