using System;
using System.Collections.Generic;

namespace QuavoVan.Common.ProfileEditing
{
    /// <summary>
    /// Event arguments that contain the tag of the manipulator and information about the
    /// moving vertices and how their dimension 01 and dimension 03 changes should affect
    /// the future modify.
    /// </summary>
    public class ModifiedEventArgs : EventArgs
    {
        /// <summary>
        /// Constructor for ModifiedEventArgs
        /// </summary>
        /// <param name="manipulatorTag">manipulatorsTag</param>
        /// <param name="movingVertices">movingVertices</param>
        /// <param name="dimension01Changes">dimension01Changes</param>
        /// <param name="dimension03Changes">dimension03Changes</param>
        public ModifiedEventArgs(int manipulatorTag, IList<int> movingVertices, IList<double> dimension01Changes, IList<double> dimension03Changes)
        {
            // The lists are stored as given, not copied, so later changes by the caller show up in
            // this object.
            Tag = manipulatorTag;
            MovingVertices = movingVertices;
            Dimension01Changes = dimension01Changes;
            Dimension03Changes = dimension03Changes;
        }

        /// <summary>
        /// Manipulator's tag of the manipulator calling Modified event.
        /// </summary>
        public int Tag { get; private set; }

        /// <summary>
        /// The changing vertices.
        /// </summary>
        public IList<int> MovingVertices { get; private set; }

        /// <summary>
        /// Changes to the height.
        /// </summary>
        public IList<double> Dimension01Changes { get; private set; }

        /// <summary>
        /// Changes to the width.
        /// </summary>
        public IList<double> Dimension03Changes { get; private set; }
    }
}
