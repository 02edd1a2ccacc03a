using Tekla.BIM.DirectManipulation.Geometry;
using Tekla.BIM.DirectManipulation.Geometry.Builder;
using Tekla.BIM.DirectManipulation.Services;
using Tekla.BIM.DirectManipulation.Services.Controls;
using Tekla.BIM.DirectManipulation.Services.Graphics;
using Tekla.BIM.DirectManipulation.Services.Interaction;
using Tekla.BIM.DirectManipulation.Services.Localization;
using Tekla.BIM.DirectManipulation.Services.Manipulators;
using Tekla.BIM.DirectManipulation.Services.Session;
using Tekla.BIM.DirectManipulation.Services.Toleration;
using Tekla.Common.Geometry;
using QuavoVan.Common.PolygonManipulation.ContextualTools;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;
using System;
using System.Collections;
using Tekla.BIM;
using Tekla.BIM.Toolkit;

namespace QuavoVan.Common.PolygonManipulation;
/// <summary>
/// Implements interaction with a polygon where applicable each vertex point needs a corresponding profile point.
/// </summary>
/// <typeparam name="TPoint">Polygon point type</typeparam>
public class PolygonManipulator<TPoint> : PolygonManipulatorBase<TPoint>
    where TPoint : Tekla.Structures.Geometry3d.Point, new()
{
    /// <inheritdoc />
    public PolygonManipulator(bool closed, object parent, Func<ArrayList> verticesResolver = null) : base(closed, parent)
    {
        // Without a resolver the vertices live in a private empty list owned by this instance;
        // with one, the list is fetched through the delegate, so callers can supply a list that
        // changes underneath the manipulator.
        this.resolver = verticesResolver == null
                        ? DataResolver<ArrayList>.GetStorage(new ArrayList())
                        : DataResolver<ArrayList>.GetDynamic(verticesResolver);
    }
    /// <summary>
    /// Read-only so the storage mode picked in the constructor stays fixed for the life of the
    /// manipulator.
    /// </summary>
    private readonly DataResolver<ArrayList> resolver;

    /// <inheritdoc />
    public sealed override ArrayList Vertices => this.resolver.Data;

    /// <summary>
    /// Sets a new parent
    /// <para>Should be called when the reference of the original parent of this instance changes.</para>
    /// </summary>
    /// <param name="parent">The new parent</param>
    internal void SetParent(object parent) => this.Parent = parent;
}
