namespace lantara.datamngr
{
	/// <summary>
	/// Kind of a scanned object or attribute. The integer value is stored in the block flags and
	/// in the first part of a column formula, so new values go to the end only.
	/// </summary>
	public enum EntType
	{
		UnknownObject,
		Entity,
		BlockRef,
		BlockDef,
		BlockRefEmpty,
		BlockAttribute,
		ConstantAttribute,
		EmptyAttribute,
		Extents,
		DynamicBlock,
		AnonymousBlock,
		AecObject,
		AecProperty,
		UnknownAttribute,
		AttDefinitionTable,
		ConstantDefinition,
		AttributeDefinition,
		DynamicAttribute
	}
}
