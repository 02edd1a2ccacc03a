/*
 * Shows a chamfer-type drop-down and X, Y and optional DZ1/DZ2 value boxes for a polygon vertex,
 * and writes each edit to the chamfer of every selected vertex. CreateNewControls builds fresh
 * controls, fills them from the target vertex's contour-point chamfer and only then sets the
 * target, so later StateChanged events reach ApplyChanges. Both the list and the value boxes build
 * one full Chamfer from all current values plus the selected type. ApplyChanges copies that
 * chamfer onto each selected ContourPoint, refreshes complex segments when enabled and calls the
 * commit delegate. Drop-down positions map to chamfer types by index in both directions, so the
 * item order in Initialize must match SelectChamferType and GetSelectedChamferType.
 */
namespace QuavoVan.Common.PolygonManipulation.ContextualTools;

using Tekla.BIM.DirectManipulation.Services.Controls;
using Tekla.BIM.DirectManipulation.Services.Localization;
using Tekla.Structures.DirectManipulation.Adapter.Controls;
using Tekla.Structures.Model;

public sealed class ChamferPropertiesTool : ToolBase<LoopNode>
{
	/// <summary>
	/// Called once at the end of every applied change. Its bool result is ignored.
	/// </summary>
	private readonly Func<bool> doCommitToModel;
	private DropDownListControl chamferList;
	/// <summary>
	/// Stays null while the controls are being filled, and also when the node is not a LoopVertex;
	/// ApplyChanges then writes nothing.
	/// </summary>
	private LoopVertex targetNode;
	private ValueBoxControl valueBoxDz1;
	private ValueBoxControl valueBoxDz2;
	private ValueBoxControl valueBoxX;
	private ValueBoxControl valueBoxY;

	public ChamferPropertiesTool(Func<bool> doCommitToModel)
	{
		this.doCommitToModel = doCommitToModel;
	}

	public override ContextualToolType ToolType => ContextualToolType.Modification;

	/// <summary>
	/// When false the DZ boxes are not yielded. Their values, read from the vertex, still go into
	/// every chamfer written.
	/// </summary>
	public bool SupportDzValues { get; set; }
	public bool DisableLineAndArc { get; set; }
	/// <summary>
	/// Hides the arc-point item rather than removing it, so the later indices 5 to 7 keep their
	/// meaning.
	/// </summary>
	public bool DisableArcPoint { get; set; }

	public override IEnumerable<ControlBase> CreateNewControls(LoopNode targetNode)
	{
		// Iterator body: nothing here, including Initialize, runs until the caller enumerates the
		// result. The flags must be set before that happens, because Initialize reads them.
		Initialize();

		// The target is cleared while the boxes are filled, so the StateChanged events raised
		// meanwhile write nothing, to the previous target or the new one.
		this.targetNode = null;
		PopulateControls(targetNode);

		// For a node that is not a vertex the target stays null, and edits in these controls are
		// ignored.
		this.targetNode = targetNode as LoopVertex;

		yield return chamferList;

		yield return valueBoxX;
		yield return valueBoxY;

		if (SupportDzValues)
		{
			yield return valueBoxDz1;
			yield return valueBoxDz2;
		}
	}

	private static Chamfer CreateChamfer(double x, double y, double dz1, double dz2, Chamfer.ChamferTypeEnum type)
	{
		return new Chamfer
		{
			X = x,
			Y = y,
			DZ1 = dz1,
			DZ2 = dz2,
			Type = type
		};
	}

	/// <summary>
	/// Copies the values into the existing chamfer object in place rather than replacing it on the
	/// contour point.
	/// </summary>
	private static void UpdateChamfer(Chamfer oldChamfer, Chamfer newChamfer)
	{
		oldChamfer.X = newChamfer.X;
		oldChamfer.Y = newChamfer.Y;
		oldChamfer.DZ1 = newChamfer.DZ1;
		oldChamfer.DZ2 = newChamfer.DZ2;
		oldChamfer.Type = newChamfer.Type;
	}

	private void Initialize()
	{
		chamferList = new DropDownListControl { Tooltip = "albl_Chamfer" };
		LocalizedString xTitle = "albl_x";
		LocalizedString yTitle = "albl_y";
		LocalizedString dz1Title = "albl_dz1";
		LocalizedString dz2Title = "albl_dz2";
		valueBoxX = new ValueBoxControl(0.0) { Tooltip = xTitle };
		valueBoxY = new ValueBoxControl(0.0) { Tooltip = yTitle };
		valueBoxDz1 = new ValueBoxControl(0.0) { Tooltip = dz1Title };
		valueBoxDz2 = new ValueBoxControl(0.0) { Tooltip = dz2Title };
		valueBoxX.SetTitleText(xTitle.ToLocalString());
		valueBoxY.SetTitleText(yTitle.ToLocalString());
		valueBoxDz1.SetTitleText(dz1Title.ToLocalString());
		valueBoxDz2.SetTitleText(dz2Title.ToLocalString());

		// The order fixes the index mapping: 0 None, 1 Line, 2 Rounding, 3 Arc, 4 Arc point, 5
		// Square, 6 Square parallel, 7 Line and arc.
		chamferList.Items.Add(new LabelControl("albl_None", ToolbarBitmaps.Modify.Chamfer_none));
		chamferList.Items.Add(new LabelControl("albl_Line", ToolbarBitmaps.Modify.Chamfer_line));
		chamferList.Items.Add(new LabelControl("albl_Rounding", ToolbarBitmaps.Modify.Chamfer_rounding));
		chamferList.Items.Add(new LabelControl("albl_Arc", ToolbarBitmaps.Modify.Chamfer_arc));
		var chamferPointItem = new LabelControl("albl_Arc_Point", ToolbarBitmaps.Modify.Chamfer_arc_point);
		if (DisableArcPoint)
			chamferPointItem.Visible = false;
		chamferList.Items.Add(chamferPointItem);
		chamferList.Items.Add(new LabelControl("albl_Square", ToolbarBitmaps.Modify.Chamfer_square));
		chamferList.Items.Add(new LabelControl("albl_Square_Parallel", ToolbarBitmaps.Modify.Chamfer_square_parallel));

		// Omitting this item is harmless to the mapping only because it is last, at index 7.
		if (!DisableLineAndArc)
			chamferList.Items.Add(new LabelControl("albl_Line_And_Arc", ToolbarBitmaps.Modify.Chamfer_line_and_arc));

		chamferList.StateChanged += ChamferListStateChanged;
		valueBoxX.StateChanged += ValueBoxStateChanged;
		valueBoxY.StateChanged += ValueBoxStateChanged;
		valueBoxDz1.StateChanged += ValueBoxStateChanged;
		valueBoxDz2.StateChanged += ValueBoxStateChanged;
	}

	private void PopulateControls(LoopNode loopNode)
	{
		// For a non-vertex node or a point that is not a ContourPoint, the boxes keep 0.0 and no
		// item is selected here.
		if (loopNode is LoopVertex currentNode && currentNode.Point.Point is ContourPoint point)
		{
			valueBoxX.Value = point.Chamfer.X;
			valueBoxY.Value = point.Chamfer.Y;
			valueBoxDz1.Value = point.Chamfer.DZ1;
			valueBoxDz2.Value = point.Chamfer.DZ2;
			SelectChamferType(point.Chamfer.Type);
		}
	}

	private void SelectChamferType(Chamfer.ChamferTypeEnum chamferType)
	{
		var selectedChamferType = chamferType;
		// A disabled type is shown as None. For example, a CHAMFER_LINE_ARC vertex with
		// DisableLineAndArc shows index 0, and any later edit then writes CHAMFER_NONE.
		if (DisableLineAndArc && chamferType == Chamfer.ChamferTypeEnum.CHAMFER_LINE_ARC)
			selectedChamferType = Chamfer.ChamferTypeEnum.CHAMFER_NONE;
		if (DisableArcPoint && chamferType == Chamfer.ChamferTypeEnum.CHAMFER_ARC_POINT)
			selectedChamferType = Chamfer.ChamferTypeEnum.CHAMFER_NONE;

		switch (selectedChamferType)
		{
			// Covers CHAMFER_NONE and any type without its own case.
			default:
				chamferList.SelectedItem = chamferList.Items[0];
				break;
			case Chamfer.ChamferTypeEnum.CHAMFER_LINE:
				chamferList.SelectedItem = chamferList.Items[1];
				break;
			case Chamfer.ChamferTypeEnum.CHAMFER_ROUNDING:
				chamferList.SelectedItem = chamferList.Items[2];
				break;
			case Chamfer.ChamferTypeEnum.CHAMFER_ARC:
				chamferList.SelectedItem = chamferList.Items[3];
				break;
			case Chamfer.ChamferTypeEnum.CHAMFER_ARC_POINT:
				chamferList.SelectedItem = chamferList.Items[4];
				break;
			case Chamfer.ChamferTypeEnum.CHAMFER_SQUARE:
				chamferList.SelectedItem = chamferList.Items[5];
				break;
			case Chamfer.ChamferTypeEnum.CHAMFER_SQUARE_PARALLEL:
				chamferList.SelectedItem = chamferList.Items[6];
				break;
			case Chamfer.ChamferTypeEnum.CHAMFER_LINE_ARC:
				chamferList.SelectedItem = chamferList.Items[7];
				break;
		}

		UpdateToolsVisibility();
	}

	private Chamfer.ChamferTypeEnum GetSelectedChamferType()
	{
		// IndexOf gives -1 when nothing is selected, which falls to CHAMFER_NONE.
		switch (chamferList.Items.IndexOf(chamferList.SelectedItem))
		{
			default:
				return Chamfer.ChamferTypeEnum.CHAMFER_NONE;
			case 1:
				return Chamfer.ChamferTypeEnum.CHAMFER_LINE;
			case 2:
				return Chamfer.ChamferTypeEnum.CHAMFER_ROUNDING;
			case 3:
				return Chamfer.ChamferTypeEnum.CHAMFER_ARC;
			case 4:
				return Chamfer.ChamferTypeEnum.CHAMFER_ARC_POINT;
			case 5:
				return Chamfer.ChamferTypeEnum.CHAMFER_SQUARE;
			case 6:
				return Chamfer.ChamferTypeEnum.CHAMFER_SQUARE_PARALLEL;
			case 7:
				return Chamfer.ChamferTypeEnum.CHAMFER_LINE_ARC;
		}
	}

	private void ChamferListStateChanged(ControlBase sender)
	{
		UpdateToolsVisibility();
		// The values of hidden boxes are still used to build the chamfer.
		var newChamfer = CreateChamfer(valueBoxX.Value, valueBoxY.Value, valueBoxDz1.Value, valueBoxDz2.Value, GetSelectedChamferType());
		ApplyChanges(newChamfer);
	}

	private void UpdateToolsVisibility()
	{
		// None and Arc point hide X and Y, Rounding and Arc show only X, and every other index
		// shows both. The DZ boxes are not touched here.
		switch (chamferList.Items.IndexOf(chamferList.SelectedItem))
		{
			case 0:
			case 4:
				valueBoxX.Visible = false;
				valueBoxY.Visible = false;
				return;
			case 2:
			case 3:
				valueBoxX.Visible = true;
				valueBoxY.Visible = false;
				return;
			default:
				valueBoxX.Visible = true;
				valueBoxY.Visible = true;
				return;
		}
	}

	private void ApplyChanges(Chamfer newChamfer)
	{
		if (targetNode is null)
			return;
		// Edits go to every selected vertex of the polygon; the target itself is changed only if
		// it is selected.
		foreach (var loopVertex in from v in targetNode.Polygon.Vertices
			where v.Selected
			select v)
		{
			if (loopVertex.Point.Point is not ContourPoint contourPoint)
				continue;
			UpdateChamfer(contourPoint.Chamfer, newChamfer);
			loopVertex.Point.Modified = true;
		}

		// The refresh runs once, after all vertices are updated and before the commit.
		if (targetNode.Polygon.CreateComplexSegmentHandle)
			targetNode.Polygon.RefreshAnyComplexSegment();
		doCommitToModel.Invoke();
	}

	private void ValueBoxStateChanged(ControlBase sender)
	{
		var newChamfer = CreateChamfer(valueBoxX.Value, valueBoxY.Value, valueBoxDz1.Value, valueBoxDz2.Value, GetSelectedChamferType());
		ApplyChanges(newChamfer);
	}
}
