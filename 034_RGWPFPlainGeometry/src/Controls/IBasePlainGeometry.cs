/*
 * Declares what a plane shape control exposes to its editor: placement and styling state,
 * selection and operation flags, save and restore, undo and redo, and hooks that the scale, rotate
 * and mirror gestures call at their start, during them and at their end. The start hooks return an
 * object and the end hooks return another; the rotate handler stores these on the old and new
 * sides of the operation it records. IPlainPie adds read-outs for pies and a containment test.
 */
using RG.WPF.PlainGeometry.Controls;
using RG.WPF.PlainGeometry.Model;

using RG.WPF.PlainGeometry.Utils;

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace RG.WPF.PlainGeometry.Controls
{
	public enum MirrorType
	{
		Vertical = 0,
		Horizontal,
		Diagonal,
		None,
		/// <summary>
		/// Normal, Horizonte and Hierarchical are aliases that share the values of None, Horizontal
		/// and Diagonal, so they compare equal to those members.
		/// </summary>
		Normal = None,
		Horizonte = Horizontal,
		Hierarchical = Diagonal
	}

	public interface IBasePlainGeometry
	{
		bool IsRotatePointChanged { get; set; }

		Panel Container { get; set; }
		Point Location { get; set; }
		bool LineStyle { get; set; }
		Brush LineBrush { get; set; }
		bool IsSelected { get; set; }
		bool IsMultiSelected { get; set; }
		bool IsOperating { get; set; }

		double Scale { get; set; }
		string Id { get; set; }
		bool IsDeepColorMode { get; set; }
		Rect Bound { get; }

		PlainGeometryMode Mode { get; set; }
		PlainGeometryType Type { get; }

		Action<Point> AdjustLocationAction { get; set; }
		Action<Operation> OnModified { get; set; }
		Func<Vector, Vector, Vector, Vector, object> OnScaleStart { get; set; }
		Action<Double, Double> OnScaling { get; set; }
		Func<object> OnScaleEnd { get; set; }

		Action<MirrorType, double, Double, Point> OnMirrorTypeChanged { get; set; }
		Action<Vector> OnMirrorChangedForAdjustLocation { get; set; }
		Func<Point, object> OnRotateStart { get; set; }
		Action<Double> OnRotating { get; set; }
		Func<object> OnRotateEnd { get; set; }
		IEnumerable<System.Windows.Media.Geometry> Outlines { get; }

		event EventHandler OnOperating;
		event EventHandler OnOperated;
		event EventHandler OnRelease;

		BasePlainSaveInfo GetSaveInfo();
		void SetSaveInfo(BasePlainSaveInfo info);
		void SetDefaultBrush(Brush brush);
		void Undo(Action<Operation> action);
		void Redo(Action<Operation> action);
		void ShowPoints();
		void HidePoints();

		void ScaleTo(double scale);
		void RotateTo(double angle);
		void MoveTo(Vector offset);
	}

	public interface IPlainPie
	{
		Double Angle { get; }
		Point WorldCenter { get; }
		Double ScaledRadius { get; }
		bool Contains(Vector vector);
	}
}
