/*
 * Applies progress actions to the progress state by changing the given state object in place and
 * returning it. ShouldReduceStateForAction accepts exactly the five action types that Reduce
 * handles, and any other action leaves the state unchanged.
 */
using Elvavex.BlazorAdmin.State.Actions;
using Elvavex.Helpers;
using System;

namespace Elvavex.BlazorAdmin.State
{
    public class ProgressReducer : IStateReducer<ProgressState>
    {
        public ProgressState Reduce(ProgressState state, IStateAction action)
        {
            // This check must come before the StartProgressAction check. ChangeProgressAction
            // derives from StartProgressAction, so in the other order a change would clear the
            // collected progress info and drop its Progress value.
            if (action is ChangeProgressAction progressAction)
            {
                // Each null field keeps the current value. For example, Progress 40 with every
                // other field null only moves the progress to 40 and keeps the progress visible.
                state.Progress = progressAction.Progress ?? state.Progress;
                state.Count = progressAction.Count ?? state.Count;
                state.Undetermined = progressAction.Undetermined ?? state.Undetermined;
                state.IsProgress = true;
                state.Title = progressAction.Title ?? state.Title;
                state.Description = progressAction.Description ?? state.Description;
                return state;
            }

            if (action is StopProgressAction stopAction)
            {
                if (!String.IsNullOrEmpty(stopAction.InfoMessage))
                    state.AddMessage(stopAction.InfoMessage, MessageType.Info);
                // Only IsProgress is turned off; the title, counts and messages stay in the state.
                state.IsProgress = false;
                return state;
            }

            if (action is StartProgressAction startAction)
            {
                state.Count = startAction.Count ?? state.Count;
                state.Undetermined = startAction.Undetermined ?? state.Undetermined;
                state.IsProgress = true;
                state.Title = startAction.Title ?? state.Title;
                state.Description = startAction.Description ?? state.Description;
                // Starting a run clears ProgressInfo, but Progress itself is not reset here.
                state.ProgressInfo.Clear();
                return state;
            }

            if (action is ProgressMessageAction messageAction)
            {
                state.AddMessage(messageAction.Message, messageAction.MessageType);
                return state;
            }

            if (action is ProgressExceptioAction excepionAction)
            {
                state.AddException(excepionAction.Exception);
                return state;
            }

            return state;
        }

        public ProgressState GetInitialState() => new ProgressState() { };

        public ProgressState Clone(ProgressState state) => state.Clone();

        public bool ShouldReduceStateForAction(object action)
        {
            if (action is ChangeProgressAction)
                return true;

            if (action is StopProgressAction)
                return true;

            if (action is StartProgressAction)
                return true;

            if (action is ProgressMessageAction)
                return true;

            if (action is ProgressExceptioAction)
                return true;

            return false;
        }
    }
}
