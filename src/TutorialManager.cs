/*
 * Two fixed stage indices, 0 and 1, named for tutorial steps.
 */
using UnityEngine;


public class TutorialManager
{
    public static readonly int StepDragStageIdx = 0;
    public static readonly int StepCameraStageIdx = 1;
}
