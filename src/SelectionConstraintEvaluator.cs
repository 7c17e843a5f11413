namespace MatchLogic
{
    /// <summary>
    /// Base for checks of whether a selection of type TSelection meets its minimum pick rules.
    /// </summary>
    public abstract class SelectionConstraintEvaluator<TSelection> : ISelectionConstraintEvaluator where TSelection : VariableSelection
    {
        protected TSelection Selection { get;  }

        protected SelectionConstraintEvaluator(TSelection selection)
        {
            Selection = selection;
        }

        // Override this in your derived class and put
        // your constraint evaluation logic in here
        public abstract bool AreMinimumConstraintsSatisfied();
    }
}
