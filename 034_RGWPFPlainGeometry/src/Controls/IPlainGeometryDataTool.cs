/*
 * Extends the shape contract with undo recording and with the point, line and hit-test data that
 * editing tools work with. Shapes expose their vertices as PlainPoint items looked up by index,
 * along with their hit points and bounds, and they convert points between screen, local and world
 * coordinates. The rotate handler calls LogControlPoints on an operation's old step before a
 * gesture and on its new step after it, then calls RecordOperation.
 */
using RG.WPF.PlainGeometry.Model;
using RG.WPF.PlainGeometry.Controls.Geometry;
using RG.WPF.PlainGeometry.Utils;

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace RG.WPF.PlainGeometry.Controls
{
	public interface IPlainGeometryDataTool : IBasePlainGeometry, IUndoRedo
	{
		int Index { get; }
		IInputElement InputElement { get; }

		PointCollection Points { get; }
		List<PlainPoint> PlainPoints { get; }
		List<PlainLineSegment> PlainLines { get; }
		List<IPlainGeometryDataTool> OrderGeometries { get; }
		List<Point> HitPoints { get; }

		RectangleGeometry WorldBound { get; }

		Canvas Canvas { get; }
		Grid Grid { get; }

		bool TryGetPlainPoint(int index, out PlainPoint point);
		bool IsHollowPoint(PlainPoint plainPoint);

		void ResetLocalRotateCenter();
		void UpdateOrderGeometries();
		bool CanHit(Point point);
		bool IsInRegion(Point point);
		void LogControlPoints(ControlPointsStep step);
		void UpdateGeometryData(PlainPoint point);
		Rect UpdateBound();
		void AdjustPoints(Vector offset);
		bool HitArea(RectangleGeometry geometry);
		bool IsHited(IPlainGeometryDataTool geometry);
		bool IsHited(PlainLineSegment line);
		bool IsHited(Point point);
		void UpdateHitedObjects(PlainLineSegment line, Point point);
		void AdjustLocation(Vector offset, bool updateRotateCenter = true);
		void UpdateHitPoints();
		
		/// <summary>
		/// The six conversions cover each ordered pair of the screen, local and world spaces.
		/// </summary>
		Point ScreenToLocal(Point screenPoint);
		Point ScreenToWorld(Point screenPoint);
		Point LocalToScreen(Point localPoint);
		Point LocalToWorld(Point localPoint);
		Point WorldToLocal(Point worldPoint);
		Point WorldToScreen(Point worldPoint);
	}
}
