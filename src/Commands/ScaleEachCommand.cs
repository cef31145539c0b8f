/*
 * Scales each selected object separately about its own anchor point, so that objects stay in place
 * instead of moving toward one shared center. RunCommand collects the objects and the anchor kind.
 * It converts every object into an anchor plane with GetGeometryPeculiarPoint. It then asks for
 * scale factors through GetBasePoint and RequestPoints. A Generator subclass supplies one factor
 * per object, either the same value, an even ramp or a seeded random spread. DynamicScaleViewer
 * previews the scaled objects while the cursor moves, and it writes the live factor back into the
 * shared generator. The final loop applies the factors to the objects in selection order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using System.Drawing;
using System.Drawing.Drawing2D;
using Rhino.Display;
using Rhino.UI.Gumball;

namespace Commands.Commands
{
	/// <summary>
	/// Hidden keeps the command out of command-name autocomplete, although typing its full name
	/// still runs it.
	/// </summary>
	[CommandStyle(Style.Hidden)]
	public class ScaleEachCommand : Command
	{
		public ScaleEachCommand()
		{
			// Rhino only creates one instance of each command class defined in a
			// plug-in, so it is safe to store a refence in a static property.
			Instance = this;
		}

		///<summary>The only instance of this command.</summary>
		public static ScaleEachCommand Instance
		{
			get; private set;
		}

		///<returns>The command name as it appears on the Rhino command line.</returns>
		public override string EnglishName => "ScaleEach";

		/// <summary>
		/// Achieves dynamic scaling proportion.
		/// </summary>
		/// <param name="doc">The Rhino model in which to run the command.</param>
		/// <param name="mode">
		/// The Rhino.Commands.RunMode enum indicates whether the command was
		/// run as a script or interactively by a user.
		/// </param>
		/// <returns>
		/// The command result. This will be Result.Success, Result.Failure or
		/// Result.Cancel.
		/// </returns>
		protected override Result RunCommand(RhinoDoc doc, RunMode mode)
		{
			var go = new GetObject
			{
				GeometryFilter = ObjectType.PointSet | ObjectType.Curve | ObjectType.Surface | ObjectType.Brep | ObjectType.Mesh |
				                 ObjectType.Annotation | ObjectType.InstanceReference | ObjectType.Detail | ObjectType.Hatch |
				                 ObjectType.SubD | ObjectType.Extrusion,
			};
			go.EnablePreSelect(true, false);
			go.EnablePressEnterWhenDonePrompt(true);
			// These names are read back by index and cast to PeculiarPointType, so their order
			// must match the enum values.
			string[] list = {"Centroid", "BoundingBoxMiddleCenter", "AnyBoundingBoxPoint", "GumballAnchor"};
			var peculiarPointType = PeculiarPointType.Centroid;
			go.AddOptionList("From", list, (int) peculiarPointType); // momentary change
			go.SetCommandPrompt("Select geometry to scale");
			object snapReference = null;
			Generator factors = new SameGenerator();
			GetResult result;
			// GetMultiple(1, 0) needs at least one object and sets no upper limit. Choosing an
			// option records the anchor kind and prompts again. Any result other than Object,
			// Option or Cancel also prompts again.
			while ((result = go.GetMultiple(1, 0)) != GetResult.Object)
			{
				if (result == GetResult.Option)
				{
					peculiarPointType = (PeculiarPointType) go.Option().CurrentListOptionIndex;
					continue;
				}

				if (result == GetResult.Cancel) break;
			}

			int objectCount = go.ObjectCount;
			if (result == GetResult.Cancel || objectCount == 0) return Result.Cancel;
			List<ObjRef> refs = new List<ObjRef>();

			// Null references are skipped, so each later list is indexed by position in refs and
			// not by position in the selection.
			for (var i = 0; i < objectCount; i++)
			{
				ObjRef objectRef = go.Object(i);
				if (objectRef != null) refs.Add(objectRef);
			}

			switch (peculiarPointType)
			{
				// For this mode, one picked point is turned into a relative position inside a
				// bounding box. Every object later gets the same relative position inside its own
				// box.
				case PeculiarPointType.AnyBoundingBoxPoint:
				{
					// We should get the bounding box to decipher the point on it

					GetPoint getPoint = new GetPoint();
					getPoint.PermitConstraintOptions(true);
					Rhino.DocObjects.RhinoObject bboxObject = null;
					snapReference = null;
					// We do not support context for simplicity reasons
					if (getPoint.Get() == GetResult.Point)
					{
						ObjRef snapping = getPoint.PointOnObject();
						if (snapping != null)
						{
							// The point snapped should variate from the actual point finished onto
							for (var i = 0; i < refs.Count; i++)
							{
								// Runtime serial numbers identify which selected object the picked
								// point snapped onto. That object's box then becomes the reference
								// box.
								if (refs[i].RuntimeSerialNumber == snapping.RuntimeSerialNumber)
								{
									bboxObject = refs[i].Object();
									snapReference = bboxObject;
									break;
								}
							}
						}

						// We cannot snap the reference if we smashed all objs
						if (snapReference == null)
						{
							var point = getPoint.Point();
							var closestDist = double.PositiveInfinity;
							for (var i = 0; i < refs.Count; i++)
							{
								// With no usable snap, the selected object whose
								// construction-plane bounding box lies nearest the picked point
								// becomes the reference. Squared distance is enough to compare
								// them.
								refs[i].Geometry().GetBoundingBox(GetCPlane(doc), out var bbox);
								var dist = (point - bbox.ClosestPoint(point)).SquareLength;
								if (dist < closestDist)
								{
									closestDist = dist;
									bboxObject = refs[i].Object();
								}
							}

							if (bboxObject == null)
							{
								// Just obtains the first object
								snapReference = refs[0].Object();
							}
						}
					}

					// We then reuse this value (if existing) or we supply the value of a fixed point inside user-related bbox
					if (bboxObject != null)
					{
						bboxObject.Geometry.GetBoundingBox(GetCPlane(doc), out var bbox);
						// Moving the base plane to the box center makes each axis interval
						// symmetric about zero. A box 10 wide therefore spans -5 to 5 along its X
						// axis.
						bbox.RepositionBasePlane(bbox.Center);
						var point = getPoint.Point();
						// The picked point's plane coordinates and its signed height are measured
						// in the box's own frame.
						bbox.Plane.ClosestParameter(point, out double aI, out double bI);
						double height = bbox.Plane.DistanceTo(point);
						var rangeX = bbox.X.Length;
						// The coordinate is normalised to 0..1 along the axis. Example: aI = 2.5
						// on a 10-wide box gives (2.5 - (-5)) / 10 = 0.75. A flat axis uses 0.5,
						// the middle.
						if (rangeX != 0) rangeX = (aI - bbox.X.Min) / rangeX;
						else rangeX = 0.5;
						var rangeY = bbox.Y.Length;
						if (rangeY != 0) rangeY = (bI - bbox.Y.Min) / rangeY;
						else rangeY = 0.5;
						var rangeZ = bbox.Z.Length;
						if (rangeZ != 0) rangeZ = (height - bbox.Z.Min) / rangeZ;
						else rangeZ = 0.5;
						Vector3d is3dPercentageVector = new Vector3d(rangeX, rangeY, rangeZ);
						// snapReference now holds the normalised vector, which
						// GetGeometryPeculiarPoint later casts back to Vector3d for every object.
						snapReference = is3dPercentageVector;
					}

					getPoint.Dispose();
					// Reaching this line with no reference means no point was picked, so the
					// command ends without scaling.
					if (snapReference == null) return Result.Cancel;
					break;
				}
			}

			// There is one anchor plane per reference, in the same order as refs. Each plane's
			// origin is the fixed point for that object's scaling.
			var peculiarPoints = refs.Select(r => GetGeometryPeculiarPoint(GetCPlane(doc), r.Geometry(), r, peculiarPointType, snapReference)).ToList();
			var getMouseBase = new GetPoint();
			getMouseBase.AcceptNumber(true, false);
			getMouseBase.SetCommandPrompt("Select second scale point of one object, or type a factor");
			getMouseBase.AddOptionList("Mode", new[] {"Normal", "Gradient", "Random"}, 0);
			// The rubber-band line starts at the first object's anchor, because every factor is
			// measured as a distance ratio from that anchor.
			getMouseBase.DrawLineFromPoint(peculiarPoints[0].Origin, true);
			getMouseBase.DynamicDrawColor = Color.White;

			var baseResult = GetBasePoint(ref factors, peculiarPoints, getMouseBase, out Point3d point0);
			if (baseResult == Result.Cancel)
				return Result.Cancel;

			// Result.Nothing means a number was typed at the base prompt and already stored as
			// Base, so the interactive factor prompt is skipped.
			if (baseResult != Result.Nothing && RequestPoints(factors, refs, peculiarPoints, point0, "Select scale factor, or type a number", va => factors.Base = va) == Result.Cancel)
				return Result.Cancel;
			// The Gradient and Random modes need a second value, the upper factor, and it is
			// picked the same way as the first.
			if (factors is WithMaxGenerator)
				if (RequestPoints(factors, refs, peculiarPoints, point0, "Select maximum scale factor",
					    (va) => ((WithMaxGenerator) factors).Max = va) == Result.Cancel)
					return Result.Cancel;
			// Each generator yields values without end, so the loop over the objects decides how
			// many factors are taken. Factor i goes to refs[i].
			IEnumerator<double> factor = factors.GetEnumerator();
			for (var i = 0; i < peculiarPoints.Count; i++)
			{
				factor.MoveNext();
				Transform scale = Transform.Scale(peculiarPoints[i].Origin, factor.Current);
				ObjRef objectRef = refs[i];
				// Passing true replaces each original object with its transformed copy.
				doc.Objects.Transform(objectRef, scale, true);
			}

			return Result.Success;
		}

		/// <summary>
		/// The seed advances each time Random mode is chosen, so picking that mode again produces a
		/// different spread.
		/// </summary>
		private static int g_seed_number = 7;

		/// <summary>
		/// Asks for one value and hands it to updateTarget. A typed number is used as it stands. A
		/// picked point gives the ratio of its distance from the first anchor to the reference
		/// distance from that anchor to point0.
		/// </summary>
		private static Result RequestPoints(Generator factors, List<ObjRef> refs, List<Plane> peculuarPoints, Point3d point0, string cmdPrompt, Action<double> updateTarget)
		{
			using (var getScale = new GetPoint())
			{
				// The viewer gets the same updateTarget, so the generator already holds the live
				// value while the cursor moves.
				var pointsViewer = new DynamicScaleViewer(refs, point0.DistanceTo(peculuarPoints[0].Origin), peculuarPoints, peculuarPoints[0].Origin, factors, updateTarget);
				getScale.SetCommandPrompt(cmdPrompt);
				getScale.DynamicDrawColor = Color.White;
				getScale.DynamicDraw += pointsViewer.DrawOverlay;
				getScale.AcceptNumber(true, false);
				GetResult getResult = getScale.Get();
				// The handler is detached right after the prompt, so later prompts do not draw
				// this preview.
				getScale.DynamicDraw -= pointsViewer.DrawOverlay;
				if (getResult == GetResult.Cancel) return Result.Cancel;
				if (getScale.Result() == GetResult.Number)
				{
					updateTarget.Invoke(getScale.Number());
					return Result.Success;
				}

				var point1 = getScale.Point();
				// Example: the anchor is 4 units from point0 and 6 units from the picked point, so
				// the factor is 6 / 4 = 1.5. point0 never coincides with the anchor, so the
				// divisor is not zero.
				updateTarget.Invoke(peculuarPoints[0].Origin.DistanceTo(point1) / peculuarPoints[0].Origin.DistanceTo(point0));
			}

			return Result.Success;
		}

		/// <summary>
		/// Loops until a usable base point, a typed factor or a cancel arrives. The generator is
		/// passed by ref because the Mode option replaces it with a new instance.
		/// </summary>
		private static Result GetBasePoint(ref Generator factors, List<Plane> peculiarPoints, GetPoint getMouseBase, out Point3d point)
		{
			point = default(Point3d);
			for (;;)
			{
				GetResult result = getMouseBase.Get();
				switch (result)
				{
					case GetResult.Cancel:
						return Result.Cancel;
					case GetResult.Number:
						factors.Base = getMouseBase.Number();
						// A typed factor leaves a unit reference distance from the first anchor.
						point = peculiarPoints[0].Origin + peculiarPoints[0].XAxis;
						return Result.Nothing;
					case GetResult.Point:
						point = getMouseBase.Point();
						// A point on the first anchor would make the reference distance zero, and
						// every later ratio divides by that distance.
						if (point != peculiarPoints[0].Origin) return Result.Success;
						RhinoApp.WriteLine("Cannot use picked point. Choose a new one, or cancel.");
						break;
					case GetResult.Option:
					{
						// The current Base carries over when the mode changes, so a value typed
						// earlier is kept.
						var factor = factors.Base;
						// Index 0 is Normal, 1 is Gradient and any other index is Random, in the
						// order of the Mode option list.
						factors = getMouseBase.Option().CurrentListOptionIndex switch
						{
							0 => new SameGenerator(),
							1 => new LinearGenerator(peculiarPoints.Count),
							_ => new RandomGenerator(g_seed_number++)
						};

						factors.Base = factor;
						break;
					}
					default:
						// Every result not handled above, including Nothing, ends here with an
						// exception.
						throw new InvalidOperationException("Unexpecter value");
				}
			}
		}

		/// <summary>
		/// Serves as a way of storing scale factors for objects iteration.
		/// </summary>
		private abstract class Generator : IEnumerable<double>
		{
			/// <summary>
			/// Base starts at 1.0, so a generator that was never given a value leaves objects at
			/// their size.
			/// </summary>
			double m_base = 1.0;

			public abstract IEnumerator<double> GetEnumerator();

			IEnumerator IEnumerable.GetEnumerator()
			{
				return GetEnumerator();
			}

			public virtual void Reset()
			{
			}

			/// <summary>
			/// A typed or picked zero leaves the previous Base in place, because of the filter in
			/// the setter.
			/// </summary>
			public virtual double Base
			{
				get => m_base;
				set
				{
					// Zero and non-finite values are ignored.
					if (value != 0.0 && RhinoMath.IsValidDouble(value)) m_base = value;
				}
			}
		}

		private class SameGenerator : Generator
		{
			public override IEnumerator<double> GetEnumerator()
			{
				for (;;)
				{
					yield return this.Base;
				}
			}
		}

		private abstract class WithMaxGenerator : Generator
		{
			public double Max { get; set; }
		}

		private class LinearGenerator : WithMaxGenerator
		{
			public LinearGenerator(int count)
			{
				this.count = count;
			}

			/// <summary>
			/// dist is computed once per enumeration, so the Max and Base values in effect when
			/// enumeration starts apply to the whole run.
			/// </summary>
			public override IEnumerator<double> GetEnumerator()
			{
				var dist = Max - Base;
				dist /= this.count;
				for (var count = 0;;)
				{
					// Example: count 4, Base 1 and Max 2 give a step of 0.25, so the values are 1,
					// 1.25, 1.5 and 1.75.
					yield return count++ * dist + Base;
				}
			}

			private readonly int count;
		}

		private class RandomGenerator : WithMaxGenerator
		{
			public RandomGenerator(int seed)
			{
				this.seed = seed;
			}

			public override IEnumerator<double> GetEnumerator()
			{
				// A fresh Random built from the stored seed makes every enumeration repeat the
				// same sequence. The preview and the final scaling therefore give each object the
				// same factor.
				var random = new Random(seed);
				for (;;)
				{
					// Each factor falls between Base and Max, because NextDouble returns a value
					// in [0, 1).
					yield return Base + random.NextDouble() * (Max - Base);
				}
			}

			private readonly int seed;
		}

		/// <summary>
		/// Draws the preview for RequestPoints. It shares the refs list, the anchor planes and the
		/// generator with the command, and it writes the cursor-derived factor into that generator.
		/// </summary>
		private class DynamicScaleViewer
		{
			readonly List<ObjRef> m_refs;

			readonly List<Plane> m_peculiarPoints;
			private Point3d m_from;
			private Generator m_factors;
			private readonly Action<double> updateTarget;
			readonly double m_proportion0;

			public DynamicScaleViewer(List<ObjRef> refs, double baseProportion, List<Plane> peculiarPoints, Point3d from, Generator factors, Action<double> updateTarget)
			{
				m_refs = refs;
				m_peculiarPoints = peculiarPoints;
				m_from = from;
				m_factors = factors;
				this.updateTarget = updateTarget;
				m_proportion0 = baseProportion;
			}

			public void DrawOverlay(object sender, GetPointDrawEventArgs e)
			{
				// The live factor is the distance from the first anchor to the cursor divided by
				// the reference distance. This matches the ratio RequestPoints computes for a
				// picked point.
				double proportion = (m_from - e.CurrentPoint).Length;
				proportion /= m_proportion0;
				updateTarget.Invoke(proportion);
				e.Display.DrawLine(m_from, e.CurrentPoint, Color.White);
				e.Display.DrawPoint(m_from, Color.White);
				// A new enumerator is taken on each frame, so the factors reflect the value just
				// written by updateTarget.
				IEnumerator<double> factor = m_factors.GetEnumerator();
				for (var i = 0; i < m_refs.Count; i++)
				{
					// When the display asks to stop, the loop exits early and the remaining
					// objects are not drawn in this frame.
					if (e.Display.InterruptDrawing()) break;
					factor.MoveNext();
					ObjRef objectRef = m_refs[i];
					// Each object's scale is combined with the current model transform and pushed,
					// and PopModelTransform below undoes it. Push and pop stay paired on every
					// pass through the loop.
					Transform xform = e.Display.ModelTransform * Transform.Scale(m_peculiarPoints[i].Origin, factor.Current);
					e.Display.PushModelTransform(xform);
					if (objectRef != null)
					{
						GeometryBase geometry = objectRef.Geometry();
						switch (geometry.ObjectType)
						{
							case ObjectType.Curve:
								e.Display.DrawCurve(geometry as Curve, Color.White, 1);
								break;
							case ObjectType.Brep:
								e.Display.DrawBrepWires(geometry as Brep, Color.White, 1);
								break;
							case ObjectType.Mesh:
								e.Display.DrawMeshWires(geometry as Mesh, Color.White, 1);
								break;
							case ObjectType.SubD:
								e.Display.DrawSubDWires(geometry as SubD, Color.White, 1f);
								break;
							case ObjectType.Surface:
								e.Display.DrawSurface(geometry as Surface, Color.White, 1);
								break;
							default:
							{
								// Shading is switched off while DrawObject runs and then restored,
								// so objects of other types preview as wires like the cases above.
								bool shading = e.Display.DisplayPipelineAttributes.ShadingEnabled;
								e.Display.DisplayPipelineAttributes.ShadingEnabled = false;
								e.Display.DrawObject(objectRef.Object());
								e.Display.DisplayPipelineAttributes.ShadingEnabled = shading;
								break;
							}
						}
					}

					e.Display.PopModelTransform();
				}
			}
		}

		internal enum PeculiarPointType
		{
			Centroid = 0,
			BoundingBoxMiddleCenter,
			AnyBoundingBoxPoint,
			GumballAnchor,
		}

		/// <summary>
		/// Gets the construction plane of the active viewport.
		/// </summary>
		/// <param name="doc"></param>
		/// <returns></returns>
		public static Plane GetCPlane(RhinoDoc doc)
		{
			// Bounding boxes measured against this plane follow the active view's construction
			// plane axes and not the world axes.
			return doc.Views.ActiveView.ActiveViewport.ConstructionPlane();
		}

		/// <summary>
		/// Contextualises various Rhino objects into planes.
		/// </summary>
		/// <param name="cPlane">The plane coordinates of the construction plane viewport in which is found.</param>
		/// <param name="geometry">The geometry structure of the Rhino object.</param>
		/// <param name="objRef">An object reference of the Rhino object to learn more about its semblance.</param>
		/// <param name="type">The peculiar point type by which create the plane of the Rhino object.</param>
		/// <param name="data">Optional context details that can be appended if a bounding box point is selected.</param>
		/// <returns>A plane describing a peculiar point of the passed argument in the given coordinate system and with given parameters.</returns>
		private static Plane GetGeometryPeculiarPoint(Plane cPlane, GeometryBase geometry, ObjRef objRef, PeculiarPointType type, object data)
		{
			// The first switch handles the anchor kinds that are based on a bounding box or on the
			// gumball. Centroid falls through to the second switch.
			switch (type)
			{
				case PeculiarPointType.BoundingBoxMiddleCenter:
					geometry.GetBoundingBox(cPlane, out var bbox0);
					bbox0.RepositionBasePlane(bbox0.Center);
					return bbox0.Plane;
				case PeculiarPointType.AnyBoundingBoxPoint:
				{
					var is3dPercentageVector = (Vector3d) data;
					geometry.GetBoundingBox(cPlane, out var bbox);
					bbox.RepositionBasePlane(bbox.Center);
					// The box's X, Y and Z parameters are the 0..1 fractions recorded from the
					// picked point, so the origin lands at the same relative spot in this object's
					// box.
					Plane defXFrom = new Plane(bbox.Plane) {Origin = bbox.PointAt(is3dPercentageVector.X, is3dPercentageVector.Y, is3dPercentageVector.Z)};

					return defXFrom;
				}
				case PeculiarPointType.GumballAnchor:
					// An object with no gumball frame uses the center of its bounding box instead.
					if (!objRef.Object().TryGetGumballFrame(out GumballFrame frame)) return GetGeometryPeculiarPoint(cPlane, geometry, objRef, PeculiarPointType.BoundingBoxMiddleCenter, data);
					Plane bbox1 = frame.Plane;
					return bbox1;
			}

			switch (type)
			{
				case PeculiarPointType.Centroid:
					Plane xFrom;
					AreaMassProperties areaMp = null;
					switch (geometry.ObjectType)
					{
						case ObjectType.Brep:
							areaMp = AreaMassProperties.Compute(geometry as Brep);
							break;
						case ObjectType.Mesh:
							areaMp = AreaMassProperties.Compute(geometry as Mesh);
							break;
						case ObjectType.Curve:
							Curve crv = (Curve) geometry;
							// An area centroid exists only for a closed planar curve. Other curves
							// fall through to point averaging below.
							if (crv.IsClosed && crv.IsPlanar()) areaMp = AreaMassProperties.Compute(crv);
							break;
						case ObjectType.Surface:
							areaMp = AreaMassProperties.Compute(geometry as Surface);
							break;
						case ObjectType.SubD:
							areaMp = AreaMassProperties.Compute((geometry as SubD).ToBrep());
							break;
						case ObjectType.Hatch:
							areaMp = AreaMassProperties.Compute(geometry as Hatch);
							break;
						case ObjectType.Extrusion:
							areaMp = AreaMassProperties.Compute((Surface) (geometry as Extrusion));
							break;
					}

					// When the area properties are missing or the centroid is invalid, the
					// fallback cases below choose the anchor.
					if (areaMp != null)
						if (areaMp.Centroid.IsValid)
							return new Plane(cPlane) {Origin = areaMp.Centroid};

					switch (geometry.ObjectType)
					{
						case ObjectType.Curve:
							((Curve) geometry).DivideByCount(99, true, out Point3d[] crvPts);
							Point3d point = crvPts[0];
							for (int i = 1; i < crvPts.Length; i++) point += crvPts[i];
							point /= crvPts.Length;
							xFrom = new Plane(cPlane) {Origin = point};
							break;
						case ObjectType.Annotation:
							xFrom = new Plane(cPlane);
							Plane pl = ((AnnotationBase) geometry).Plane;
							xFrom.Origin = pl.Origin;
							break;
						case ObjectType.InstanceReference:
							xFrom = new Plane(cPlane) {Origin = ((InstanceObject) objRef.Object()).InsertionPoint};
							break;
						case ObjectType.Detail:
						default:
							// Details and every other type use the center of their world-aligned
							// bounding box.
							xFrom = new Plane(cPlane) {Origin = geometry.GetBoundingBox(true).Center};
							break;
					}

					return xFrom;
				default:
					return GetGeometryPeculiarPoint(cPlane, geometry, objRef, PeculiarPointType.BoundingBoxMiddleCenter, data);
			}
		}
	}
}
