using System.Collections.Generic;
using Tekla.BIM.DirectManipulation.Services.Graphics;
using Tekla.BIM.DirectManipulation.Services.Interaction;
using Tekla.BIM.DirectManipulation.Services.Manipulators;
using Tekla.BIM.Geometry;
using Tekla.Common.Geometry;
using Tekla.Structures.Model;
using GeometryTolerance = Tekla.BIM.Geometry.GeometryTolerance;
using Model = Tekla.Structures.Model;

namespace QuavoVan.Common.ProfileEditing
{
    /// <summary>
    /// Base class for rectangle profile
    /// </summary>
    public abstract class RectangleProfile : ShapeProfile
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="profileInformation">ProfileInformation</param>
        /// <param name="handleInteractor">IHandleInteractorService</param>
        /// <param name="graphicsContext">IGraphicsContext</param>
        /// <param name="manipulatorManager">ManipulatorManager</param>
        protected RectangleProfile(ProfileInformation profileInformation, IHandleInteractorService handleInteractor, IGraphicsContext graphicsContext, IManipulatorService manipulatorManager)
            : base(profileInformation, handleInteractor, graphicsContext, manipulatorManager)
        {
        }

        /// <summary>
        /// Update rectangle profile
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="args">ModifiedEventArgs</param>
        protected void RectangleManipulatorOnModify(object sender, ModifiedEventArgs args)
        {
            RectangleProfileHelper.GetMovingFaces(args, out var firstMovingFaces, out var secondMovingFaces);

            // Both face lists must be non-null and non-empty. Otherwise the drag changes nothing.
            if (firstMovingFaces != null && secondMovingFaces != null && firstMovingFaces.Count > 0 && secondMovingFaces.Count > 0)
            {
                UpdatePart(firstMovingFaces, args.Dimension01Changes, secondMovingFaces, args.Dimension03Changes);
            }
        }

        /// <summary>
        /// Update the target part.
        /// </summary>
        /// <param name="startPosition">Start position</param>
        /// <param name="endPosition">End position</param>
        /// <param name="handleTag">Handle tag</param>
        /// <param name="profileDirectionY">Y direction of profile</param>
        /// <param name="profileDirectionZ">Z direction of profile</param>
        protected void UpdatePart(Vector3 startPosition, Vector3 endPosition, int handleTag, UnitVector3 profileDirectionY, UnitVector3 profileDirectionZ)
        {
            // Tag 4 moves the start face and tag 5 the end face. All other tags change the profile
            // size.
            if (handleTag == 4)
            {
                // Equivalent start and end positions skip Modify and commit, so an empty drag is
                // not saved.
                if (!startPosition.Equivalent(endPosition))
                {
                    MoveStartFace(startPosition, endPosition);
                    Target.Modify();
                    new Model.Model().CommitChanges("TsCommand:Common.DirectModification");
                }
            }
            else if (handleTag == 5)
            {
                if (!startPosition.Equivalent(endPosition))
                {
                    MoveEndFace(startPosition, endPosition);
                    Target.Modify();
                    new Model.Model().CommitChanges("TsCommand:Common.DirectModification");
                }
            }
            else
            {
                double heightChange, widthChange;
                // heightChange and widthChange are returned along with the new profile string.
                // They decide whether anything is applied.
                var newProfile = ProfileInformation.GetNewProfile(startPosition, endPosition, handleTag, profileDirectionY, profileDirectionZ, out heightChange, out widthChange);

                // The part is modified and committed only when the profile was actually updated.
                if (TryUpdateTargetProfileAndPosition(handleTag, newProfile, heightChange, widthChange))
                {
                    Target.Modify();
                    new Model.Model().CommitChanges("TsCommand:Common.DirectModification");
                }
            }
        }

        /// <summary>
        /// Move start face
        /// </summary>
        /// <param name="startPosition">Start position</param>
        /// <param name="endPosition">End position</param>
        protected virtual void MoveStartFace(Vector3 startPosition, Vector3 endPosition)
        {
        }

        /// <summary>
        /// Move end face
        /// </summary>
        /// <param name="startPosition">Start position</param>
        /// <param name="endPosition">End position</param>
        protected virtual void MoveEndFace(Vector3 startPosition, Vector3 endPosition)
        {
        }

        /// <summary>
        /// Move start face
        /// </summary>
        /// <param name="distance">Distance</param>
        protected virtual void MoveStartFace(double distance)
        {
        }

        /// <summary>
        /// Move end face
        /// </summary>
        /// <param name="distance">Distance</param>
        protected virtual void MoveEndFace(double distance)
        {
        }

        /// <summary>
        /// Moves the reference points.
        /// </summary>
        /// <param name="heightChange">Height change</param>
        /// <param name="widthChange">Width change</param>
        /// <param name="handleTag">Handle tag</param>
        protected virtual void MoveReferencePoints(double heightChange, double widthChange, int handleTag)
        {
        }

        private void UpdatePart(IList<int> firstMovingFaces, IList<double> firstMoves, IList<int> secondMovingFaces, IList<double> secondMoves)
        {
            var somethingToMove = false;
            for (int i = 0; i < firstMovingFaces.Count; i++)
            {
                // A pair is applied when either of its moves exceeds the model tolerance. Move
                // checks each value again, so the smaller one of the pair may still be ignored.
                // firstMoves, secondMoves and secondMovingFaces must be at least as long as firstMovingFaces.
                if (System.Math.Abs(firstMoves[i]) > GeometryTolerance.Model.Distance || System.Math.Abs(secondMoves[i]) > GeometryTolerance.Model.Distance)
                {
                    Move(firstMovingFaces[i], firstMoves[i]);
                    Move(secondMovingFaces[i], secondMoves[i]);
                    somethingToMove = true;
                }
            }

            // Modify and commit run once, after every face of the drag has moved, so the whole
            // drag is saved as one change.
            if (somethingToMove)
            {
                Target.Modify();
                new Model.Model().CommitChanges("TsCommand:Common.DirectModification");
            }
        }

        /// <summary>
        /// Moves the specified part.
        /// </summary>
        /// <param name="handleTag">Handle tags</param>
        /// <param name="move">Move</param>
        private void Move(int handleTag, double move)
        {
            // Moves below the model tolerance are dropped here, even when the other move of the
            // pair passed the check in UpdatePart.
            if (System.Math.Abs(move) >= GeometryTolerance.Model.Distance)
            {
                if (handleTag == 4)
                {
                    MoveStartFace(move);
                    return;
                }

                if (handleTag == 5)
                {
                    MoveEndFace(move);
                    return;
                }

                double heightChange;
                double widthChange;

                // Tags 0 and 2 resize the width. Every other tag except 4 and 5 resizes the
                // height.
                if (handleTag == 0 || handleTag == 2)
                {
                    heightChange = 0;
                    widthChange = move;
                }
                else
                {
                    heightChange = move;
                    widthChange = 0;
                }

                var newProfile = ProfileInformation.GetNewProfile(heightChange, widthChange);
                TryUpdateTargetProfileAndPosition(handleTag, newProfile, heightChange, widthChange);
            }
        }

        private bool TryUpdateTargetProfileAndPosition(int handleTag, string newProfile, double heightChange, double widthChange)
        {
            // No profile string, or zero change in both directions, leaves the part untouched and
            // returns false.
            if (newProfile != string.Empty && (!heightChange.ZeroLength() || !widthChange.ZeroLength()))
            {
                var widthModifier  = RectangleProfileHelper.GetWidthModifier(Target.Position, handleTag);
                var heightModifier = RectangleProfileHelper.GetHeightModifier(Target.Position, handleTag);

                // For TOP and BELOW rotation the two modifiers are swapped. For example, with
                // heightModifier -1 a width change of 20 becomes -20.
                if (Target.Position.Rotation == Position.RotationEnum.TOP ||
                    Target.Position.Rotation == Position.RotationEnum.BELOW)
                {
                    widthChange  *= heightModifier;
                    heightChange *= widthModifier;
                }
                else
                {
                    widthChange  *= widthModifier;
                    heightChange *= heightModifier;
                }

                // Reference points are shifted by the signed, scaled changes before the new
                // profile string is assigned. This method never calls Modify; callers do that only
                // when it returns true.
                MoveReferencePoints(heightChange, widthChange, handleTag);

                Target.Profile.ProfileString = newProfile;
                return true;
            }

            return false;
        }
    }
}
