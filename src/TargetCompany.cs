/*
 * Plain data holder with public fields for an index, a name and three string lists, and no
 * behaviour.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace TaskReport
{
    public class TargetCompany
    {
        public int Index;
        public string Name;
        public List<string> KindList;
        public List<string> MeasureTargetList;
        public List<string> UseVolTageList;
    }
}
