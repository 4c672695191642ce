/*
 * A model is a flat list of Element objects of any subtype.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace RalveZo.BIM
{
    public class Model
    {
        public List<Element> Elements { get; set; }
    }
}
