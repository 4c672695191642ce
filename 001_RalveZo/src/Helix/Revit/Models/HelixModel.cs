/*
 * Holds a model's elements as Helix-typed lists and exposes them together as one IHelixElement
 * list. The typed lists hide the base Model lists with new. Code that sees the object as a Model
 * therefore reads the base lists, not these ones.
 */
using Autodesk.Revit.DB;
using RalveZo.BIM;
using System.Collections.Generic;
using Element = Autodesk.Revit.DB.Element;

namespace RalveZo.Helix.Revit.Models
{
    public class HelixModel : Model
    {
        private List<IHelixElement> _helixElements = null;
        /// <summary>
        /// Built on first read and then cached, so items or lists assigned afterwards are not
        /// reflected. Null lists are skipped. Levels come first, followed by walls, windows, doors
        /// and the rest in the fixed order below, so callers walking the list meet every level
        /// before any other element.
        /// </summary>
        public List<IHelixElement> HelixElements
        {
            get
            {
                if (_helixElements == null)
                {
                    _helixElements = new List<IHelixElement>();
                    if (Levels != null) _helixElements.AddRange(Levels);
                    if (Walls != null) _helixElements.AddRange(Walls);
                    if (Windows != null) _helixElements.AddRange(Windows);
                    if (Doors != null) _helixElements.AddRange(Doors);
                    if (Roofs != null) _helixElements.AddRange(Roofs);
                    if (Ceilings != null) _helixElements.AddRange(Ceilings);
                    if (Floors != null) _helixElements.AddRange(Floors);
                    if (CurtainWalls != null) _helixElements.AddRange(CurtainWalls);
                    if (GenericElements != null) _helixElements.AddRange(GenericElements);
                    if (TopographyElements != null) _helixElements.AddRange(TopographyElements);
                    if (Pipes != null) _helixElements.AddRange(Pipes);
                }
                return _helixElements;
            }
        }

        public new List<HelixLevel> Levels { get; set; }
        public new List<HelixRoof> Roofs { get; set; }
        public new List<HelixFloor> Floors { get; set; }
        public new List<HelixCeiling> Ceilings { get; set; }
        public new List<HelixWall> Walls { get; set; }
        public new List<HelixDoor> Doors { get; set; }
        public new List<HelixWindow> Windows { get; set; }
        public new List<HelixCurtainWall> CurtainWalls { get; set; }
        public new List<HelixGenericElement> GenericElements { get; set; }
        public new List<HelixTopographyElement> TopographyElements { get; set; } 
        public new List<HelixPipe> Pipes { get; set; }

    }
}
