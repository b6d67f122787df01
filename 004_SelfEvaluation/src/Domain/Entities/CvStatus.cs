namespace SelfEvaluation.Domain.Entities
{
    public enum CvStatus
    {
        None,
        NA,
        NoCv,
        NotAdded,
        NotUploaded,
        Missing,
        Pending,
        Uploaded,
        UploadedIncomplete,
        Available,
        PaperCV,
        Invalid
    }
}
