/*
 * Empty view model class: a parameterless constructor, no fields or behaviour.
 */
namespace PC_Optimisation_Interface.MVVM.ViewModel
{
    internal class TutorialViewModel
    {
        public TutorialViewModel() { }
    }
}
