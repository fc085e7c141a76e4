/*
 * Signature for subscribers that receive an answered call as an AnsweredEvent.
 */
namespace Meltaren.Agbara.API
{
    public delegate void AnsweredEventHandler(object sender, AnsweredEvent answerEvent);
}
