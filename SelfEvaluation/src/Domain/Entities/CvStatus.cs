namespace SelfEvaluation.Domain.Entities
{
    public enum CvStatus
    {
        /// <summary>
        /// None is the zero member, so an unset CV status reads as None.
        /// </summary>
        None,
        NA,
        NoCv,
        NotAdded,
        NotUploaded,
        Missing,
        Pending,
        Uploaded,
        UploadedIncomplete,
        PaperCV,
        Invalid,
        // the pages' name ("CV Uploaded") for the file store's Uploaded: a stored CV that can be downloaded
        Available = Uploaded
    }
}
