namespace EditVoicepack
{
	/// <summary>
	/// A group of the group tree in flat form: the group and the id of its parent group (null at the
	/// top level).
	/// </summary>
	public class GroupFlatSerializable
	{
		private Group  group;
		private GuidId parentGuidId;

		public GroupFlatSerializable(Group group, GuidId parentGuidId)
		{
			this.group        = group;
			this.parentGuidId = parentGuidId;
		}

		public Group Group {
			get { return group; }
		}

		public GuidId ParentGuidId {
			get { return parentGuidId; }
		}
	}
}
