using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Burst;
using Burst.Game;
using Burst.Scene;
using SnowWar;
using SnowWar.Game;

namespace SnowWar.Game
{
    /// <summary>
    /// AI team controller for controlling multiple AI controllers.
    /// </summary>
    class TAITeamController
    {
        public TAITeamController(TGameWorld gameWorld)
        {
            mGameWorld = gameWorld;
        }

        /// <summary>
        /// Update AI team controller
        /// </summary>
        /// <param name="dt">Delta time in seconds</param>
        public void Update(float dt)
        {
            for(int i = 0; i < mAIControllers.Count; i++)
            {
                mAIControllers[i].Update(dt);
            }
        }

        /// <summary>
        /// Add AI controller to this team
        /// </summary>
        public TAIController AddAIController(TCharacter character, TAIValue AILevel)
        {
            // Controllers are updated in the order they were added.
            TAIController controller = new TAIController(mGameWorld, this, character, AILevel);
            mAIControllers.Add(controller);

            return controller;
        }

        /// <summary>
        /// Nothing prevents adding the same controller twice; a duplicate would be updated twice
        /// per frame.
        /// </summary>
        public void AddAIController(TAIController controller)
        {
            mAIControllers.Add(controller);
        }

        public void RemoveAIController(TAIController controller)
        {
            mAIControllers.Remove(controller);
        }

        /// <summary>
        /// Get AI controller at index
        /// </summary>
        /// <param name="index">index</param>
        /// <returns>Return AI controller at index</returns>
        public TAIController GetAIController(int index)
        {
            return mAIControllers[index];
        }

        /// <summary>
        /// Check that item has been targeted by this team's member or not
        /// </summary>
        /// <param name="item">Item to check</param>
        /// <returns>Return true if item has been targeted, otherwise, it will return false.</returns>
        public bool IsTargetedItem(TItem item)
        {
            for (int i = 0; i < mAIControllers.Count; i ++)
            {
                if (mAIControllers[i].TargetItem == item)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Get teammate for this AI controller
        /// </summary>
        /// <param name="AIController">This AI</param>
        /// <returns>Return teammate : TAIController</returns>
        public TAIController GetTeammate(TAIController AIController)
        {
            for (int i = 0; i < mAIControllers.Count; i++)
            {
                TAIController AITeammate = mAIControllers[i];

                if (AITeammate != AIController)
                {
                    if (AITeammate.Character.TeamID == AIController.Character.TeamID)
                    {
                        return AITeammate;
                    }
                }
            }

            return null;
        }

        public int AIControllerCount
        {
            get { return mAIControllers.Count; }
        }

        TGameWorld mGameWorld;

        /// <summary>
        /// AI controller list
        /// </summary>
        List<TAIController> mAIControllers = new List<TAIController>();
    }
}
