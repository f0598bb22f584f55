// Stands in for the CAD system's API (Teigha.DatabaseServices result buffers): an in-memory stand-in, not the real thing.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Teigha.DatabaseServices
{
	public struct TypedValue
	{
		public TypedValue(int typeCode, object value) { TypeCode = (short)typeCode; Value = value; }
		public short TypeCode { get; }
		public object Value { get; }
		public override string ToString() => "(" + TypeCode + "," + Value + ")";
	}

	public sealed class ResultBuffer : IEnumerable, IDisposable
	{
		private readonly List<TypedValue> m_list = new List<TypedValue>();

		public ResultBuffer(params TypedValue[] values) { m_list.AddRange(values); }

		public void Add(TypedValue value) { m_list.Add(value); }
		public TypedValue[] AsArray() => m_list.ToArray();
		public ResultBufferEnumerator GetEnumerator() => new ResultBufferEnumerator(m_list.ToArray());
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
		public bool IsDisposed { get; private set; }
		public void Dispose() { IsDisposed = true; }
	}

	public class ResultBufferEnumerator : IEnumerator
	{
		private readonly TypedValue[] m_values;
		private int m_i = -1;
		internal ResultBufferEnumerator(TypedValue[] values) { m_values = values; }
		public TypedValue Current => m_values[m_i];
		object IEnumerator.Current => Current;
		public bool MoveNext() => ++m_i < m_values.Length;
		public void Reset() { m_i = -1; }
	}

	// The standard DXF group codes (one name per code).
	public enum DxfCode
	{
		Invalid = -9999, XDictionary = -6, PReactors = -5, Operator = -4, XDataStart = -3, FirstEntityId = -2, End = -1,
		Start = 0, Text = 1, BlockName = 2, AttributePrompt = 3, TextBigFontFile = 4, Handle = 5, LinetypeName = 6,
		TextStyleName = 7, LayerName = 8, CLShapeText = 9, XCoordinate = 10, YCoordinate = 20, ZCoordinate = 30,
		Elevation = 38, Thickness = 39, Real = 40, LinetypeScale = 48, DashLength = 49, Angle = 50, Visibility = 60,
		Color = 62, Int16 = 70, Int32 = 90, Subclass = 100, ControlString = 102, Int8 = 280, Bool = 290,
		SoftPointerId = 330, HardPointerId = 340, SoftOwnershipId = 350, HardOwnershipId = 360, LineWeight = 370,
		Comment = 999, ExtendedDataAsciiString = 1000, ExtendedDataRegAppName = 1001, ExtendedDataControlString = 1002,
		ExtendedDataLayerName = 1003, ExtendedDataBinaryChunk = 1004, ExtendedDataHandle = 1005,
		ExtendedDataXCoordinate = 1010, ExtendedDataWorldXCoordinate = 1011, ExtendedDataWorldXDisp = 1012, ExtendedDataWorldXDir = 1013,
		ExtendedDataYCoordinate = 1020, ExtendedDataWorldYCoordinate = 1021, ExtendedDataWorldYDisp = 1022, ExtendedDataWorldYDir = 1023,
		ExtendedDataZCoordinate = 1030, ExtendedDataWorldZCoordinate = 1031, ExtendedDataWorldZDisp = 1032, ExtendedDataWorldZDir = 1033,
		ExtendedDataReal = 1040, ExtendedDataDist = 1041, ExtendedDataScale = 1042, ExtendedDataInteger16 = 1070, ExtendedDataInteger32 = 1071
	}
}
