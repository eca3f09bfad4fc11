/*
 * Serializable frame layout that JsonUtility reads, so JSON keys must match these field names
 * exactly; one X3DAvatarData holds the hand, body, facial and arm parts of a single frame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace AvatarPlayer
{
    [Serializable]
    public class X3DAvatarData
    {
        public X3DAvatarHandData HandData;
        public X3DAvatarBodyData BodyData;
        public X3DAvatarExpressivData ExpressivData;
        public X3DAvatarArmData ArmData;
    }
    
    [Serializable]
    public class X3DAvatarHandData
    {
        public X3DAvatarTransform LeftHandAnchor;
        public X3DAvatarTransform RightHandAnchor;
        
        public List<X3DAvatarTransform> LeftHandBoneList;
        public List<X3DAvatarTransform> RightHandBoneList;
    }

    [Serializable]
    public class X3DAvatarArmData
    {
        public Quaternion LUpperArm_Rotation;
        public Quaternion RUpperArm_Rotation;
        public Quaternion LForeArm_Rotation;
        public Quaternion RForeArm_Rotation;
    }
    
    [Serializable]
    public class X3DAvatarBodyData
    {
        public List<X3DAvatarTransform> BodyBoneList;
    }
    
    [Serializable]
    public class X3DAvatarExpressivData
    {
        public List<X3DBlendShapeParam> HeadBlendShapeParam;
    }

    [Serializable]
    public class X3DAvatarTransform
    {
        /// <summary>
        /// A joint name for body bones, or the hand bone key 0–23 as a decimal string for hand
        /// bones.
        /// </summary>
        public string Name;
        /// <summary>
        /// Read only for body_JNT.
        /// </summary>
        public Vector3 LocalPos;
        public Quaternion LocalRotation;
    }
    
    [Serializable]
    public class X3DBlendShapeParam
    {
        /// <summary>
        /// Blend shape index on the head mesh, with Weight passed unchanged to SetBlendShapeWeight.
        /// </summary>
        public int Index;
        public float Weight;
    }
}
