/*
 * Holds a snapshot of 384 button states and 6 axis values and compares snapshots whole or in
 * parts; a null argument always compares unequal.
 */
using System.Linq;

namespace LanleLio
{
    public class SimHubControllerRemapperBridgeState
    {
        public bool[] Buttons = new bool[384];
        public double[] Axis = new double[6];

        public bool Compare(SimHubControllerRemapperBridgeState state)
        {
            if (state == null)
            {
                return false;
            }
            return Enumerable.SequenceEqual(Buttons, state.Buttons) && Enumerable.SequenceEqual(Axis, state.Axis);
        }

        public bool CompareAxis(SimHubControllerRemapperBridgeState state)
        {
            if (state == null)
            {
                return false;
            }
            return Enumerable.SequenceEqual(Axis, state.Axis);
        }
        
		/// <summary>
		/// Buttons are compared in blocks of 128 per controller, so controller 2 covers indexes 256
		/// to 383. With 384 buttons on both sides, a controller of 3 or more compares two empty
		/// sequences and returns true.
		/// </summary>
		public bool CompareButtonsRange(SimHubControllerRemapperBridgeState state, int controller){
			if(state == null){
				return false;
			}
			return Buttons.Skip(controller * 128).Take(128).SequenceEqual(state.Buttons.Skip(controller * 128).Take(128));
		}
    }
}
