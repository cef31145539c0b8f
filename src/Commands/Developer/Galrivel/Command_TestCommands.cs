/*
 * A hidden command lets the user pick an annotation and opens a modal dialog that shows the
 * annotation's rich text, plain text and dimension user text, with an editable area whose contents
 * replace the annotation's text. The command wraps the document and the picked ObjRef in a view
 * model, and the panel binds its text areas to that model through DataContext. The Update button
 * calls UpdateText, which writes the typed text into the geometry, commits and replaces the
 * object, redraws, and then raises change notifications so the read-only areas show the new
 * values.
 */
using Eto.Drawing;
using Eto.Forms;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.UI;
using System;

namespace Commands.Commands.Developer.Galrivel
{
	#region TestTextDimCommand
	[Rhino.Commands.CommandStyle(Rhino.Commands.Style.Hidden)]
	public class TestTextCommand : Rhino.Commands.Command
	{
		public override string EnglishName => "TestTextString";
		
		protected override Result RunCommand(RhinoDoc doc, RunMode mode)
		{
			GetObject go = new GetObject();
			go.SetCommandPrompt("Pick annotation");
			// Any result other than a picked object, including a cancelled pick, ends the command
			// as Failure.
			if (go.Get() != GetResult.Object)
			{
				return Result.Failure;
			}

			ObjRef objref = go.Object(0);
			// Only annotation objects (text or dimensions) go on; the view model reads
			// AnnotationGeometry from this object.
			AnnotationObjectBase text = objref.Object() as AnnotationObjectBase;
			if (text == null)
			{
				return Result.Failure;
			}

			TestTextStringPanel control = new TestTextStringPanel(new TestTextStringVM(doc, objref));

			var dlg = new Rhino.UI.Forms.CommandDialog();

			dlg.Title = "Text String";
			dlg.Content = control;
			dlg.MinimumSize = new Size(400, 300);
			dlg.ShowHelpButton = false;
			// The dialog offers a single Close button: the default button is relabelled and the
			// abort button is hidden, so closing is the only way out.
			dlg.DefaultButton.Text = "Close";
			dlg.AbortButton.Visible = false;
			
			Control container = RhinoEtoApp.MainWindow;
			
			// The command's result is the dialog's result, so closing the dialog ends the command.
			return dlg.ShowModal(container);
		}
	}
	#endregion

	#region Panel

	public class TestTextStringPanel : Panel
	{
	
		public TestTextStringPanel(TestTextStringVM vm)
		{
			//store the whole view model in the panel
			//this will allow to access it throughout the panel component
			this.DataContext = vm;

			//TEXTFIELD for raw text string
			var textArea = new TextArea() { Size = new Size(-1, 200) };
			// Two-way binding sends each edit into RawText, which is the string UpdateText later
			// writes to the annotation.
			textArea.TextBinding.BindDataContext((TestTextStringVM m) => m.RawText, DualBindingMode.TwoWay);

			//TEXTFIELD for parsedtext from RT
			var textArea2 = new TextArea() { ReadOnly = true,  Size = new Size(-1, 200) };
			// ParsedText has no setter, so only the model-to-view direction has an effect; the
			// area refreshes when UpdateText raises "ParsedText".
			textArea2.TextBinding.BindDataContext((TestTextStringVM m) => m.ParsedText, DualBindingMode.TwoWay);

			//TEXTFIELD for UserText
			var textArea4 = new TextArea() { ReadOnly = true, Size = new Size(-1, 60) };
			textArea4.TextBinding.BindDataContext((TestTextStringVM m) => m.PlainUserText, DualBindingMode.TwoWay);

			//TEXTFIELD for PlainText
			var textArea3 = new TextArea() { ReadOnly = true, Size = new Size(-1, 60) };
			textArea3.TextBinding.BindDataContext((TestTextStringVM m) => m.PlainText, DualBindingMode.TwoWay);

			//BUTTON action
			var button = new Button { Text = "Update" };
			button.Click += Updatebutton_Click;

			var mainTableLayout = new TableLayout { Spacing = new Size(5, 5) };			
			mainTableLayout.Rows.Add(new TableRow(new TableCell(new Label { Text = "Type here and press Update to change text" })));
			// Only the editable area's row scales in height, so it takes any extra space when the
			// dialog is resized.
			mainTableLayout.Rows.Add(new TableRow { Cells = { textArea }, ScaleHeight = true });
			mainTableLayout.Rows.Add(new TableRow { Cells = { button }, ScaleHeight = false });
			mainTableLayout.Rows.Add(new TableRow(new TableCell(new Label { Text = "Rtf text recomposed" })));
			mainTableLayout.Rows.Add(new TableRow { Cells = { textArea2 }, ScaleHeight = false });
			mainTableLayout.Rows.Add(new TableRow(new TableCell(new Label { Text = "User text" })));
			mainTableLayout.Rows.Add(new TableRow { Cells = { textArea4 }, ScaleHeight = false });
			mainTableLayout.Rows.Add(new TableRow(new TableCell(new Label { Text = "Plain text" })));
			mainTableLayout.Rows.Add(new TableRow { Cells = { textArea3 }, ScaleHeight = false });

			this.Content = mainTableLayout;		
		}
		private void Updatebutton_Click(object sender, EventArgs e)
		{
			// Relies on the DataContext set in the constructor being a TestTextStringVM.
			var context = this.DataContext as TestTextStringVM;
			context.UpdateText();
		}
	}
	#endregion

	#region ViewModel
	public class TestTextStringVM : ViewModel
	{
		RhinoDoc m_doc = null;
		ObjRef m_objref = null;
		AnnotationObjectBase m_text_obj = null;
		Guid m_objid = Guid.Empty;
		string m_raw_text_string = string.Empty;

		/// <summary>
		/// The model holds the document, the ObjRef and the annotation object; if the referenced
		/// object is not an annotation, all three fields stay null.
		/// </summary>
		public TestTextStringVM(RhinoDoc doc, ObjRef objref)
		{
			var entity = objref.Object() as AnnotationObjectBase;
			//is the object a text entity or dim?
			if (entity == null)
				return;

			m_doc = doc;
			m_objref = objref;

			m_text_obj = entity;

		}

		public string RawText
		{
			get { return m_raw_text_string; }
			set
			{
				// SetProperty stores the value and raises the change notification used by the
				// two-way binding.
				SetProperty(value, ref m_raw_text_string);
			}
		}
		public string ParsedText
		{
			get {
				return m_text_obj.AnnotationGeometry.RichText;	
			}
			
		}

		public string PlainText
		{
			get
			{
				return m_text_obj.AnnotationGeometry.PlainText;
			}
		}

		public string PlainUserText
		{
			get
			{
				// Only dimension types carry user text; every other annotation type, such as plain
				// text, shows an empty string.
				switch (m_text_obj.AnnotationGeometry.AnnotationType)
				{
					case AnnotationType.Aligned:
					case AnnotationType.Angular:
					case AnnotationType.Angular3pt:
					case AnnotationType.Diameter:
					case AnnotationType.Rotated:
					case AnnotationType.Radius:
					case AnnotationType.Ordinate:
						return (m_text_obj.AnnotationGeometry as Dimension).PlainUserText;
				}
				return "";
			}
		}

		/// <summary>
		/// The order matters: the text is set on the geometry, committed to the object, the object
		/// is replaced in the document table, and only then are notifications raised, so the bound
		/// getters read the updated geometry.
		/// </summary>
		public void UpdateText()
		{

			//get text object
			var geom = m_text_obj.AnnotationGeometry as AnnotationBase;
			var dimstyle = geom.DimensionStyle;

			//update text 
			geom.SetRichText(m_raw_text_string, dimstyle);

			//Commit text changes to the object
			//this will also update geometry bounding box
			m_text_obj.CommitChanges();

			//replace in entity table
			m_doc.Objects.Replace(m_objref, m_text_obj);


			//re-draw
			m_doc.Views.Redraw();

			// Without these notifications the read-only areas would keep showing the text from
			// before the update.
			RaisePropertyChanged("PlainText");
			RaisePropertyChanged("ParsedText");
			RaisePropertyChanged("PlainUserText");
		}

	}
	#endregion
}
