/*
 * Records the rigidbody and starting pose on Start, plus the local position of an optional child
 * named "center_of_mass". OnResetGame puts the body back there, zeroes its velocities and
 * reapplies that centre of mass. Subclasses must call base.Start before they use mRigidBody.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class ResetablePhysicsObject : ResetableObject
{
    protected Rigidbody mRigidBody;
    private Vector3 mInitialPosition;
    private Quaternion mInitialRotation;
    private Vector3 mCenterOfMass;
    private bool mHasCenterOfMass;

    protected override void Start()
    {
        base.Start();
        mRigidBody = GetComponent<Rigidbody>();
        mInitialPosition = transform.position;
        mInitialRotation = transform.rotation;
        mHasCenterOfMass = false;

        Transform CenterOfMassTransform = transform.Find("center_of_mass");
        if(null != CenterOfMassTransform)
        {
            mHasCenterOfMass = true;
            mCenterOfMass = CenterOfMassTransform.localPosition;
            // Setting centerOfMass overrides the rigidbody's automatic value.
            mRigidBody.centerOfMass = mCenterOfMass;
        }
    }

    public override void OnResetGame()
    {
        transform.position = mInitialPosition;
        transform.rotation = mInitialRotation;
        mRigidBody.velocity = Vector3.zero;
        mRigidBody.angularVelocity = Vector3.zero;
        if(mHasCenterOfMass)
        {
            mRigidBody.centerOfMass = mCenterOfMass;
        }
    }
}
