/*
 * Precomputes which CubeFaces value sits on each of a cube's six sides, plus a matching rotation
 * quaternion, for each of the 24 rotation states listed below. CreateDefault builds the unrotated
 * mapping. Create copies that mapping and applies a fixed sequence of quarter turns about the
 * world X, Y and Z axes; each turn moves four side values one place along and premultiplies Axis.
 * The results are stored in static readonly fields during type initialization, and Get looks a
 * state up with a switch, falling back to Default. Because the type is a struct, Get hands each
 * caller its own copy, so the stored entries cannot be altered through it.
 */
using System;
using UnityEngine;

namespace JalleNor.PixCraft.World
{
    /// <summary>
    /// Serializable lets Unity serialize the public fields of this struct when it is used as a
    /// field of a serialized object.
    /// </summary>
    [Serializable]
    public struct RotatedCubeFaceSelector
    {
        /// <summary>
        /// Each side field holds the CubeFaces value shown on that side after rotation. In Default
        /// every side holds its own face, and each quarter turn moves four of these values one side
        /// along.
        /// </summary>
        public CubeFaces Top;
        public CubeFaces Bottom;
        public CubeFaces Left;
        public CubeFaces Right;
        public CubeFaces Near;
        public CubeFaces Far;

        /// <summary>
        /// The accumulated rotation, starting at Quaternion.identity. Each step premultiplies a
        /// 90-degree AngleAxis turn, so every turn is about a fixed world axis, not an axis already
        /// turned by earlier steps.
        /// </summary>
        public Quaternion Axis;
        /// <summary>
        /// The rotation state this selector was built for. Create sets it before applying any
        /// turns, and CreateDefault sets UpUp.
        /// </summary>
        public BlockRotationStates State;

        /// <summary>
        /// Static Properties
        /// Used for quick reference to return structs
        /// </summary>
        public static readonly RotatedCubeFaceSelector Default = CreateDefault();

        /// <summary>
        /// Static readonly fields are initialized in textual order, so Default must stay declared
        /// above these. Create starts by copying Default; if Default were not yet set, each entry
        /// would start from a zeroed struct instead of the identity mapping.
        /// </summary>
        public static readonly RotatedCubeFaceSelector UpUp = Create(BlockRotationStates.UpUp);
        public static readonly RotatedCubeFaceSelector UpDown = Create(BlockRotationStates.UpDown);
        public static readonly RotatedCubeFaceSelector UpLeft = Create(BlockRotationStates.UpLeft);
        public static readonly RotatedCubeFaceSelector UpRight = Create(BlockRotationStates.UpRight);
        public static readonly RotatedCubeFaceSelector DownUp = Create(BlockRotationStates.DownUp);
        public static readonly RotatedCubeFaceSelector DownDown = Create(BlockRotationStates.DownDown);
        public static readonly RotatedCubeFaceSelector DownLeft = Create(BlockRotationStates.DownLeft);
        public static readonly RotatedCubeFaceSelector DownRight = Create(BlockRotationStates.DownRight);
        public static readonly RotatedCubeFaceSelector LeftUp = Create(BlockRotationStates.LeftUp);
        public static readonly RotatedCubeFaceSelector LeftDown = Create(BlockRotationStates.LeftDown);
        public static readonly RotatedCubeFaceSelector LeftLeft = Create(BlockRotationStates.LeftLeft);
        public static readonly RotatedCubeFaceSelector LeftRight = Create(BlockRotationStates.LeftRight);
        public static readonly RotatedCubeFaceSelector RightUp = Create(BlockRotationStates.RightUp);
        public static readonly RotatedCubeFaceSelector RightDown = Create(BlockRotationStates.RightDown);
        public static readonly RotatedCubeFaceSelector RightLeft = Create(BlockRotationStates.RightLeft);
        public static readonly RotatedCubeFaceSelector RightRight = Create(BlockRotationStates.RightRight);
        public static readonly RotatedCubeFaceSelector ForwardsUp = Create(BlockRotationStates.ForwardsUp);
        public static readonly RotatedCubeFaceSelector ForwardsDown = Create(BlockRotationStates.ForwardsDown);
        public static readonly RotatedCubeFaceSelector ForwardsLeft = Create(BlockRotationStates.ForwardsLeft);
        public static readonly RotatedCubeFaceSelector ForwardsRight = Create(BlockRotationStates.ForwardsRight);
        public static readonly RotatedCubeFaceSelector BackwardsUp = Create(BlockRotationStates.BackwardsUp);
        public static readonly RotatedCubeFaceSelector BackwardsDown = Create(BlockRotationStates.BackwardsDown);
        public static readonly RotatedCubeFaceSelector BackwardsLeft = Create(BlockRotationStates.BackwardsLeft);
        public static readonly RotatedCubeFaceSelector BackwardsRight = Create(BlockRotationStates.BackwardsRight);

        /// <summary>
        /// Returns the precomputed selector for state, as a copy. Any value not listed in the
        /// switch, including one cast from an out-of-range integer, gets Default without logging;
        /// Default has State UpUp and identity Axis.
        /// </summary>
        public static RotatedCubeFaceSelector Get(BlockRotationStates state)
        {
            switch (state)
            {
                case BlockRotationStates.UpUp: return UpUp;
                case BlockRotationStates.UpDown: return UpDown;
                case BlockRotationStates.UpLeft: return UpLeft;
                case BlockRotationStates.UpRight: return UpRight;
                case BlockRotationStates.DownUp: return DownUp;
                case BlockRotationStates.DownDown: return DownDown;
                case BlockRotationStates.DownLeft: return DownLeft;
                case BlockRotationStates.DownRight: return DownRight;
                case BlockRotationStates.LeftUp: return LeftUp;
                case BlockRotationStates.LeftDown: return LeftDown;
                case BlockRotationStates.LeftLeft: return LeftLeft;
                case BlockRotationStates.LeftRight: return LeftRight;
                case BlockRotationStates.RightUp: return RightUp;
                case BlockRotationStates.RightDown: return RightDown;
                case BlockRotationStates.RightLeft: return RightLeft;
                case BlockRotationStates.RightRight: return RightRight;
                case BlockRotationStates.ForwardsUp: return ForwardsUp;
                case BlockRotationStates.ForwardsDown: return ForwardsDown;
                case BlockRotationStates.ForwardsLeft: return ForwardsLeft;
                case BlockRotationStates.ForwardsRight: return ForwardsRight;
                case BlockRotationStates.BackwardsUp: return BackwardsUp;
                case BlockRotationStates.BackwardsDown: return BackwardsDown;
                case BlockRotationStates.BackwardsLeft: return BackwardsLeft;
                case BlockRotationStates.BackwardsRight: return BackwardsRight;
                default: return Default;
            }
        }

        /// <summary>
        /// Builds the identity mapping, in which every side shows its own face. It is the starting
        /// point for every Create call and the fallback for unknown states.
        /// </summary>
        private static RotatedCubeFaceSelector CreateDefault()
        {
            RotatedCubeFaceSelector rotatedCubeFaceSelector = new RotatedCubeFaceSelector();
            {
                rotatedCubeFaceSelector.Top = CubeFaces.Top;
                rotatedCubeFaceSelector.Bottom = CubeFaces.Bottom;
                rotatedCubeFaceSelector.Left = CubeFaces.Left;
                rotatedCubeFaceSelector.Right = CubeFaces.Right;
                rotatedCubeFaceSelector.Near = CubeFaces.Near;
                rotatedCubeFaceSelector.Far = CubeFaces.Far;
                rotatedCubeFaceSelector.State = BlockRotationStates.UpUp;
                rotatedCubeFaceSelector.Axis = Quaternion.identity;
            }

            return rotatedCubeFaceSelector;
        }

        /// <summary>
        /// Copies Default, records state, then applies that state's turns in the order written.
        /// Since Default is a struct, the copy leaves the shared Default untouched. Turns about
        /// different axes do not commute, so reordering the calls in a case changes both the face
        /// mapping and Axis.
        /// </summary>
        private static RotatedCubeFaceSelector Create(BlockRotationStates state)
        {
            RotatedCubeFaceSelector rotatedCubeFaceSelector = Default;
            rotatedCubeFaceSelector.State = state;

            switch (state)
            {
                // UpUp needs no turn and keeps the identity mapping, with State already set to
                // UpUp above.
                case BlockRotationStates.UpUp: break;
                case BlockRotationStates.UpDown:
                    {
                        // Two quarter turns about Y make a half turn. Traced from Default: Near,
                        // Right, Far and Left end up holding CubeFaces.Far, Left, Near and Right,
                        // while Top and Bottom are unchanged.
                        rotatedCubeFaceSelector.IncrementY(); rotatedCubeFaceSelector.IncrementY();
                        break;
                    }
                case BlockRotationStates.UpLeft:
                    {
                        rotatedCubeFaceSelector.DecrementY();
                        break;
                    }
                case BlockRotationStates.UpRight:
                    {
                        rotatedCubeFaceSelector.IncrementY();
                        break;
                    }
                case BlockRotationStates.DownUp:
                    {
                        // Two quarter turns about X swap Top with Bottom and Near with Far. Top
                        // ends up holding CubeFaces.Bottom and Near holds CubeFaces.Far; Left and
                        // Right keep their own faces.
                        rotatedCubeFaceSelector.IncrementX(); rotatedCubeFaceSelector.IncrementX();
                        break;
                    }
                case BlockRotationStates.DownDown:
                    {
                        rotatedCubeFaceSelector.IncrementZ(); rotatedCubeFaceSelector.IncrementZ();
                        break;
                    }
                case BlockRotationStates.DownLeft:
                    {
                        // Traced from Default: the two Z turns swap Top with Bottom and Left with
                        // Right. The Y turn then leaves Near holding CubeFaces.Left, Right holding
                        // Far, Far holding Right and Left holding Near, with Top and Bottom
                        // holding Bottom and Top.
                        rotatedCubeFaceSelector.IncrementZ(); rotatedCubeFaceSelector.IncrementZ(); rotatedCubeFaceSelector.IncrementY();
                        break;
                    }
                case BlockRotationStates.DownRight:
                    {
                        rotatedCubeFaceSelector.IncrementX(); rotatedCubeFaceSelector.IncrementX(); rotatedCubeFaceSelector.IncrementY();
                        break;
                    }
                case BlockRotationStates.LeftUp:
                    {
                        // Every Left state ends with one X turn. The Y turns before it differ per
                        // state: one, inverse one, two or none.
                        rotatedCubeFaceSelector.IncrementY(); rotatedCubeFaceSelector.IncrementX();
                        break;
                    }
                case BlockRotationStates.LeftDown:
                    {
                        rotatedCubeFaceSelector.DecrementY(); rotatedCubeFaceSelector.IncrementX();
                        break;
                    }
                case BlockRotationStates.LeftLeft:
                    {
                        rotatedCubeFaceSelector.IncrementY(); rotatedCubeFaceSelector.IncrementY(); rotatedCubeFaceSelector.IncrementX();
                        break;
                    }
                case BlockRotationStates.LeftRight:
                    {
                        rotatedCubeFaceSelector.IncrementX();
                        break;
                    }
                case BlockRotationStates.RightUp:
                    {
                        // Every Right state ends with one inverse X turn. Traced for RightUp: the
                        // inverse Y turn followed by the inverse X turn leaves Near holding
                        // CubeFaces.Top, Top holding Right, Far holding Bottom, Bottom holding
                        // Left, Left holding Far and Right holding Near.
                        rotatedCubeFaceSelector.DecrementY(); rotatedCubeFaceSelector.DecrementX();
                        break;
                    }
                case BlockRotationStates.RightDown:
                    {
                        rotatedCubeFaceSelector.IncrementY(); rotatedCubeFaceSelector.DecrementX();
                        break;
                    }
                case BlockRotationStates.RightLeft:
                    {
                        rotatedCubeFaceSelector.DecrementX();
                        break;
                    }
                case BlockRotationStates.RightRight:
                    {
                        rotatedCubeFaceSelector.IncrementY(); rotatedCubeFaceSelector.IncrementY(); rotatedCubeFaceSelector.DecrementX();
                        break;
                    }
                case BlockRotationStates.ForwardsUp:
                    {
                        // Each Forwards state repeats the matching Backwards sequence, with a Y
                        // half turn inserted right after the Z turn.
                        rotatedCubeFaceSelector.IncrementZ(); rotatedCubeFaceSelector.IncrementY(); rotatedCubeFaceSelector.IncrementY();
                        break;
                    }
                case BlockRotationStates.ForwardsDown:
                    {
                        rotatedCubeFaceSelector.IncrementZ(); rotatedCubeFaceSelector.IncrementY(); rotatedCubeFaceSelector.IncrementY(); rotatedCubeFaceSelector.IncrementX(); rotatedCubeFaceSelector.IncrementX();
                        break;
                    }
                case BlockRotationStates.ForwardsLeft:
                    {
                        rotatedCubeFaceSelector.IncrementZ(); rotatedCubeFaceSelector.IncrementY(); rotatedCubeFaceSelector.IncrementY(); rotatedCubeFaceSelector.IncrementX();
                        break;
                    }
                case BlockRotationStates.ForwardsRight:
                    {
                        rotatedCubeFaceSelector.IncrementZ(); rotatedCubeFaceSelector.IncrementY(); rotatedCubeFaceSelector.IncrementY(); rotatedCubeFaceSelector.DecrementX();
                        break;
                    }
                case BlockRotationStates.BackwardsUp:
                    {
                        // Each Backwards state starts with one Z turn. It is then followed by two
                        // X turns for Down, one X turn for Left and one inverse X turn for Right.
                        rotatedCubeFaceSelector.IncrementZ();
                        break;
                    }
                case BlockRotationStates.BackwardsDown:
                    {
                        rotatedCubeFaceSelector.IncrementZ(); rotatedCubeFaceSelector.IncrementX(); rotatedCubeFaceSelector.IncrementX();
                        break;
                    }
                case BlockRotationStates.BackwardsLeft:
                    {
                        rotatedCubeFaceSelector.IncrementZ(); rotatedCubeFaceSelector.IncrementX();
                        break;
                    }
                case BlockRotationStates.BackwardsRight:
                    {
                        rotatedCubeFaceSelector.IncrementZ(); rotatedCubeFaceSelector.DecrementX();
                        break;
                    }
                default:
                    {
                        // Any state not handled above is logged as an error and answered with
                        // Default itself. The state set at the top is discarded, so the result's
                        // State is UpUp.
                        Debug.LogErrorFormat("Unknown BlockRotationStates value: '{0}'", state);
                        return Default;
                    }
            }

            return rotatedCubeFaceSelector;
        }

        /// <summary>
        /// Quarter turn about world X. Bottom's face moves to Near, Near's to Top, Top's to Far and
        /// Far's to Bottom, with Left and Right untouched. All four old values are read into locals
        /// first, so none is overwritten before it has been moved.
        /// </summary>
        private void IncrementX()
        {
            Axis = Quaternion.AngleAxis(90, Vector3.right) * Axis;
            CubeFaces nearSideTemp = Near;
            CubeFaces bottomTemp = Bottom;
            CubeFaces farSideTemp = Far;
            CubeFaces topTemp = Top;
            Near = bottomTemp;
            Top = nearSideTemp;
            Far = topTemp;
            Bottom = farSideTemp;
        }

        /// <summary>
        /// Quarter turn about world Y. Right's face moves to Near, Far's to Right, Left's to Far
        /// and Near's to Left; Top and Bottom are untouched.
        /// </summary>
        private void IncrementY()
        {
            Axis = Quaternion.AngleAxis(90, Vector3.up) * Axis;
            CubeFaces nearSideTemp = Near;
            CubeFaces rightTemp = Right;
            CubeFaces farSideTemp = Far;
            CubeFaces leftTemp = Left;
            Near = rightTemp;
            Right = farSideTemp;
            Far = leftTemp;
            Left = nearSideTemp;
        }

        /// <summary>
        /// Quarter turn about world Z (Vector3.forward). Right's face moves to Top, Bottom's to
        /// Right, Left's to Bottom and Top's to Left; Near and Far are untouched.
        /// </summary>
        private void IncrementZ()
        {
            Axis = Quaternion.AngleAxis(90, Vector3.forward) * Axis;
            CubeFaces topTemp = Top;
            CubeFaces rightTemp = Right;
            CubeFaces bottomTemp = Bottom;
            CubeFaces leftTemp = Left;
            Top = rightTemp;
            Right = bottomTemp;
            Bottom = leftTemp;
            Left = topTemp;
        }

        /// <summary>
        /// Inverse of IncrementX, using a -90 degree turn. Top's face moves to Near, Far's to Top,
        /// Bottom's to Far and Near's to Bottom. IncrementX followed by DecrementX restores the
        /// faces exactly, and Axis up to floating-point rounding.
        /// </summary>
        private void DecrementX()
        {
            Axis = Quaternion.AngleAxis(-90, Vector3.right) * Axis;
            CubeFaces nearSideTemp = Near;
            CubeFaces bottomTemp = Bottom;
            CubeFaces farSideTemp = Far;
            CubeFaces topTemp = Top;
            Near = topTemp;
            Top = farSideTemp;
            Far = bottomTemp;
            Bottom = nearSideTemp;
        }

        /// <summary>
        /// Inverse of IncrementY. Left's face moves to Near, Far's to Left, Right's to Far and
        /// Near's to Right.
        /// </summary>
        private void DecrementY()
        {
            Axis = Quaternion.AngleAxis(-90, Vector3.up) * Axis;
            CubeFaces nearSideTemp = Near;
            CubeFaces rightTemp = Right;
            CubeFaces farSideTemp = Far;
            CubeFaces leftTemp = Left;
            Near = leftTemp;
            Left = farSideTemp;
            Far = rightTemp;
            Right = nearSideTemp;
        }

        /// <summary>
        /// Inverse of IncrementZ. Left's face moves to Top, Bottom's to Left, Right's to Bottom and
        /// Top's to Right.
        /// </summary>
        private void DecrementZ()
        {
            Axis = Quaternion.AngleAxis(-90, Vector3.forward) * Axis;
            CubeFaces topTemp = Top;
            CubeFaces rightTemp = Right;
            CubeFaces bottomTemp = Bottom;
            CubeFaces leftTemp = Left;
            Top = leftTemp;
            Left = bottomTemp;
            Bottom = rightTemp;
            Right = topTemp;
        }
    }
}
