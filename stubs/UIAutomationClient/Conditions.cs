// A stand-in for UI Automation's conditions.

namespace System.Windows.Automation
{
	public abstract class Condition
	{
		public static readonly Condition TrueCondition = new BoolCondition(true);
		public static readonly Condition FalseCondition = new BoolCondition(false);

		internal abstract bool Matches(AutomationElement e);

		sealed class BoolCondition : Condition
		{
			readonly bool value;
			internal BoolCondition(bool value) { this.value = value; }
			internal override bool Matches(AutomationElement e) { return value; }
		}
	}

	public class PropertyCondition : Condition
	{
		readonly AutomationProperty property;
		readonly object value;

		public PropertyCondition(AutomationProperty property, object value)
		{
			if (property == null)
				throw new ArgumentNullException("property");
			this.property = property;
			this.value = value;
		}

		internal override bool Matches(AutomationElement e)
		{
			object v;
			try
			{
				v = e.GetCurrentPropertyValue(property);
			}
			catch (ElementNotAvailableException)
			{
				return false;
			}
			return Object.Equals(v, value);
		}
	}

	public class AndCondition : Condition
	{
		readonly Condition[] conditions;
		/// <summary>
		/// Any number of conditions, even none, is accepted here, unlike UI Automation, which
		/// throws ArgumentException for fewer than two; OrCondition does the same.
		/// </summary>
		public AndCondition(params Condition[] conditions) { this.conditions = (Condition[])conditions.Clone(); }

		internal override bool Matches(AutomationElement e)
		{
			foreach (Condition c in conditions)
				if (!c.Matches(e))
					return false;
			return true;
		}
	}

	public class OrCondition : Condition
	{
		readonly Condition[] conditions;
		public OrCondition(params Condition[] conditions) { this.conditions = (Condition[])conditions.Clone(); }

		internal override bool Matches(AutomationElement e)
		{
			foreach (Condition c in conditions)
				if (c.Matches(e))
					return true;
			return false;
		}
	}

	public class NotCondition : Condition
	{
		readonly Condition condition;
		/// <summary>
		/// A null condition is not checked here, unlike UI Automation, which throws
		/// ArgumentNullException.
		/// </summary>
		public NotCondition(Condition condition) { this.condition = condition; }
		internal override bool Matches(AutomationElement e) { return !condition.Matches(e); }
	}
}
