/*
 * Holds a text box field's width and placeholder text as IFormFieldProperties; width defaults to
 * zero and placeholder to null when unset.
 */
using System.Web;
using System.Data.SqlClient;
using Newtonsoft.Json;
using AutoMapper;
using SelfEvaluation.Helpers;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Repositories;

namespace SelfEvaluation.Domain.Entities.FormObjects
{
    public class TextBoxFieldProperties : IFormFieldProperties
    {
        public int Width { get; set; }
        public string PlaceHolder { get; set; }
    }
}
