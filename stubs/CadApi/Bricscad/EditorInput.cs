// Stands in for the CAD system's API (Bricscad.EditorInput): the editor of a document. Selections take the
// model-space entities that pass the filter; messages, views and screen updates go to the command-line log.
using System.Collections.Generic;
using Bricscad.ApplicationServices;
using Teigha.DatabaseServices;
using Teigha.Geometry;

namespace Bricscad.EditorInput
{
	public class Editor
	{
		internal Editor(Document pDoc)
		{
			Document = pDoc;
		}

		public Document Document { get; }
		/// <summary>
		/// This stub fixes it to the identity and gives it no setter; in the CAD it follows the
		/// current UCS and can be set.
		/// </summary>
		public Matrix3d CurrentUserCoordinateSystem { get; } = Matrix3d.Identity;

		public void WriteMessage(string sMessage)
		{
			Application.Log(sMessage);
		}

		public void UpdateScreen()
		{
			Application.Log("UpdateScreen");
		}

		public void SetCurrentView(ViewTableRecord pView)
		{
			Application.Log("View: center=" + pView.CenterPoint.ToString() + " width=" + pView.Width.ToString() + " height=" + pView.Height.ToString());
		}

		/// <summary>
		/// No user picks anything here: every model-space entity that passes the filter is taken,
		/// unlike the CAD, where the user makes the selection.
		/// </summary>
		public PromptSelectionResult GetSelection(PromptSelectionOptions pOptions, SelectionFilter pFilter)
		{
			Application.Log(pOptions.MessageForAdding);
			return Select(pFilter);
		}

		public PromptSelectionResult SelectAll()
		{
			return Select(null);
		}

		private PromptSelectionResult Select(SelectionFilter pFilter)
		{
			SelectionSet pSet = new SelectionSet();
			Database pDb = Document.Database;
			using (Transaction tr = pDb.TransactionManager.StartTransaction())
			{
				BlockTable pBT = (BlockTable)tr.GetObject(pDb.BlockTableId, OpenMode.ForRead);
				BlockTableRecord pMS = (BlockTableRecord)tr.GetObject(pBT[BlockTableRecord.ModelSpace], OpenMode.ForRead);
				foreach (ObjectId id in pMS)
				{
					Entity ent = (Entity)tr.GetObject(id, OpenMode.ForRead);
					if (pFilter == null || pFilter.Passes(ent))
						pSet.Items.Add(new SelectedObject(id));
				}
				tr.Commit();
			}
			return pSet.Count > 0 ? new PromptSelectionResult(PromptStatus.OK, pSet) : new PromptSelectionResult(PromptStatus.Error, null);
		}
	}

	public enum PromptStatus { OK, Error }

	public class PromptSelectionOptions
	{
		public string MessageForAdding { get; set; }
	}

	public class SelectionFilter
	{
		private TypedValue[] m_aValues;

		public SelectionFilter(TypedValue[] aValues)
		{
			m_aValues = aValues;
		}

		// DXF code 0 names the entity type; the other codes are not used as filters here.
		internal bool Passes(Entity ent)
		{
			// A type name must match in full here, while the CAD also accepts wildcards and
			// comma-separated lists for code 0.
			foreach (TypedValue tv in m_aValues)
				if (tv.TypeCode == 0 && !string.Equals(ent.DxfName, (string)tv.Value, System.StringComparison.OrdinalIgnoreCase))
					return false;
			return true;
		}
	}

	public class PromptSelectionResult
	{
		internal PromptSelectionResult(PromptStatus status, SelectionSet pSet)
		{
			Status = status;
			Value = pSet;
		}

		public PromptStatus Status { get; }
		public SelectionSet Value { get; }
	}

	public class SelectionSet
	{
		internal List<SelectedObject> Items = new List<SelectedObject>();

		public int Count { get { return Items.Count; } }
		public SelectedObject this[int i] { get { return Items[i]; } }
	}

	public class SelectedObject
	{
		internal SelectedObject(ObjectId id)
		{
			ObjectId = id;
		}

		public ObjectId ObjectId { get; }
	}
}
