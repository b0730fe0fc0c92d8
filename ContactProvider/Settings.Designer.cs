namespace ContactProvider {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "9.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<ArrayOfString xmlns:xsi=\"http://www.w3.o" +
            "rg/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">\r\n  <stri" +
            "ng>USA,United States</string>\r\n  <string>DZA,Algeria</string>\r\n  <string>ASM,Amer" +
            "ican Samoa</string>\r\n  <string>AND,Andorra</string>\r\n  <string>AIA,Anguilla</strin" +
            "g>\r\n  <string>ATG,Antigua And Barbuda</string>\r\n  <string>ARG,Argentina</string>" +
            "\r\n  <string>ARM,Armenia</string>\r\n  <string>ABW,Aruba</string>\r\n  <string>AUS,Austr" +
            "alia</string>\r\n  <string>AUT,Austria</string>\r\n  <string>AZE,Azerbaijan</string>" +
            "\r\n  <string>BHS,Bahamas</string>\r\n  <string>BHR,Bahrain</string>\r\n  <string>BGD,Bangl" +
            "adesh</string>\r\n  <string>BRB,Barbados</string>\r\n  <string>BLR,Belarus</string>\r" +
            "\n  <string>BEL,Belgium</string>\r\n  <string>BLZ,Belize</string>\r\n  <string>BEN,Benin</" +
            "string>\r\n  <string>BMU,Bermuda</string>\r\n  <string>BOL,Bolivia</string>\r\n  <string>B" +
            "WA,Botswana</string>\r\n  <string>BRA,Brazil</string>\r\n  <string>BRN,Brunei Darussa" +
            "lam</string>\r\n  <string>BDI,Burundi</string>\r\n  <string>KHM,Cambodia</string>\r\n  <str" +
            "ing>CMR,Cameroon</string>\r\n  <string>CAN,Canada</string>\r\n  <string>CPV,Cape Verde</" +
            "string>\r\n  <string>CYM,Cayman Islands</string>\r\n  <string>CAF,Central African Repub" +
            "lic</string>\r\n  <string>TCD,Chad</string>\r\n  <string>CHL,Chile</string>\r\n  <string>CH" +
            "N,China</string>\r\n  <string>COL,Colombia</string>\r\n  <string>COK,Cook Islands</strin" +
            "g>\r\n  <string>CRI,Costa Rica</string>\r\n  <string>CIV,Cote D&apos;Ivoire</string>\r" +
            "\n  <string>HRV,Croatia (Hrvatska)</string>\r\n  <string>CYP,Cyprus</string>\r\n  <string>C" +
            "ZE,Czech Republic</string>\r\n  <string>DNK,Denmark</string>\r\n  <string>DJI,Djibouti</" +
            "string>\r\n  <string>DMA,Dominica</string>\r\n  <string>DOM,Dominican Republic</string>" +
            "\r\n  <string>ECU,Ecuador</string>\r\n  <string>EGY,Egypt</string>\r\n  <string>SLV,El Salv" +
            "ador</string>\r\n  <string>GNQ,Equatorial Guinea</string>\r\n  <string>ERI,Eritrea</str" +
            "ing>\r\n  <string>EST,Estonia</string>\r\n  <string>ETH,Ethiopia</string>\r\n  <string>FLK,Fa" +
            "lkland Islands (Malvinas)</string>\r\n  <string>FRO,Faroe Islands</string>\r\n  <string" +
            ">FJI,Fiji</string>\r\n  <string>FIN,Finland</string>\r\n  <string>FRA,France</string>\r\n  " +
            "<string>FXX,France</string>\r\n  <string>GUF,French Guiana</string>\r\n  <string>PYF,Fre" +
            "nch Polynesia</string>\r\n  <string>GAB,Gabon</string>\r\n  <string>GMB,Gambia</string>\r\n" +
            "  <string>GEO,Georgia</string>\r\n  <string>DEU,Germany</string>\r\n  <string>GHA,Ghana</str" +
            "ing>\r\n  <string>GIB,Gibraltar</string>\r\n  <string>GRC,Greece</string>\r\n  <string>GRL,Greenl" +
            "and</string>\r\n  <string>GRD,Grenada</string>\r\n  <string>GLP,Guadeloupe</string>\r\n  <s" +
            "tring>GUM,Guam</string>\r\n  <string>GTM,Guatemala</string>\r\n  <string>GIN,Guinea</strin" +
            "g>\r\n  <string>GNB,Guinea-Bissau</string>\r\n  <string>GUY,Guyana</string>\r\n  <string>HTI,Ha" +
            "iti</string>\r\n  <string>HND,Honduras</string>\r\n  <string>HKG,Hong Kong</string>\r\n  <st" +
            "ring>HUN,Hungary</string>\r\n  <string>ISL,Iceland</string>\r\n  <string>IND,India</string>\r" +
            "\n  <string>IDN,Indonesia</string>\r\n  <string>IRQ,Iraq</string>\r\n  <string>IRL,Ireland</s" +
            "tring>\r\n  <string>ISR,Israel</string>\r\n  <string>ITA,Italy</string>\r\n  <string>JAM,Jamaica</" +
            "string>\r\n  <string>JPN,Japan</string>\r\n  <string>JOR,Jordan</string>\r\n  <string>KAZ,Kazakhst" +
            "an</string>\r\n  <string>KEN,Kenya</string>\r\n  <string>KIR,Kiribati</string>\r\n  <string>KOR," +
            "Korea</string>\r\n  <string>KWT,Kuwait</string>\r\n  <string>LVA,Latvia</string>\r\n  <string>LSO," +
            "Lesotho</string>\r\n  <string>LBR,Liberia</string>\r\n  <string>LIE,Liechtenstein</string>\r\n " +
            " <string>LTU,Lithuania</string>\r\n  <string>LUX,Luxembourg</string>\r\n  <string>MAC,Macau</" +
            "string>\r\n  <string>MKD,Macedonia</string>\r\n  <string>MDG,Madagascar</string>\r\n  <string>MY" +
            "S,Malaysia</string>\r\n  <string>MDV,Maldives</string>\r\n  <string>MLI,Mali</string>\r\n  <string>" +
            "MLT,Malta</string>\r\n  <string>MHL,Marshall Islands</string>\r\n  <string>MTQ,Martinique</stri" +
            "ng>\r\n  <string>MRT,Mauritania</string>\r\n  <string>MUS,Mauritius</string>\r\n  <string>MYT,Ma" +
            "yotte</string>\r\n  <string>MEX,Mexico</string>\r\n  <string>FSM,Micronesia (Federated States of)" +
            "</string>\r\n  <string>MDA,Moldova (Republic of)</string>\r\n  <string>MCO,Monaco</string>\r\n  " +
            "<string>MNG,Mongolia</string>\r\n  <string>MSR,Montserrat</string>\r\n  <string>MAR,Morocco</st" +
            "ring>\r\n  <string>MOZ,Mozambique</string>\r\n  <string>MMR,Myanmar</string>\r\n  <string>NAM,Na" +
            "mibia</string>\r\n  <string>NPL,Nepal</string>\r\n  <string>NLD,Netherlands</string>\r\n  <st" +
            "ring>ANT,Netherlands Antilles</string>\r\n  <string>NCL,New Caledonia</string>\r\n  <string>NZL," +
            "New Zealand</string>\r\n  <string>NIC,Nicaragua</string>\r\n  <string>NER,Niger</string>\r\n  <st" +
            "ring>MNP,Northern Mariana Islands</string>\r\n  <string>NOR,Norway</string>\r\n  <string>OMN,O" +
            "man</string>\r\n  <string>PAK,Pakistan</string>\r\n  <string>PLW,Palau</string>\r\n  <string>P" +
            "AN,Panama</string>\r\n  <string>PRY,Paraguay</string>\r\n  <string>PER,Peru</string>\r\n  <stri" +
            "ng>PHL,Philippines</string>\r\n  <string>PCN,Pitcairn</string>\r\n  <string>POL,Poland</st" +
            "ring>\r\n  <string>PRT,Portugal</string>\r\n  <string>PRI,Puerto Rico</string>\r\n  <string>QA" +
            "T,Qatar</string>\r\n  <string>REU,Reunion</string>\r\n  <string>ROM,Romania</string>\r\n  <s" +
            "tring>RUS,Russian Federation</string>\r\n  <string>RWA,Rwanda</string>\r\n  <string>KNA,Sai" +
            "nt Kitts And Nevis</string>\r\n  <string>LCA,Saint Lucia</string>\r\n  <string>VCT,Saint Vi" +
            "ncent And The Grenadines</string>\r\n  <string>WSM,Samoa</string>\r\n  <string>SMR,San M" +
            "arino</string>\r\n  <string>STP,Sao Tome And Principe</string>\r\n  <string>SAU,Saudi Ara" +
            "bia</string>\r\n  <string>SEN,Senegal</string>\r\n  <string>SYC,Seychelles</string>\r\n  <stri" +
            "ng>SGP,Singapore</string>\r\n  <string>SVK,Slovakia (Slovak Republic)</string>\r\n  <str" +
            "ing>SVN,Slovenia</string>\r\n  <string>SLB,Solomon Islands</string>\r\n  <string>ZAF,South " +
            "Africa</string>\r\n  <string>ESP,Spain</string>\r\n  <string>LKA,Sri Lanka</string>\r\n  <stri" +
            "ng>SHN,St. Helena</string>\r\n  <string>SPM,St. Pierre And Miquelon</string>\r\n  <string" +
            ">SUR,Suriname</string>\r\n  <string>SWE,Sweden</string>\r\n  <string>CHE,Switzerland</str" +
            "ing>\r\n  <string>TWN,Taiwan</string>\r\n  <string>TZA,Tanzania (United Republic of)</strin" +
            "g>\r\n  <string>THA,Thailand</string>\r\n  <string>TGO,Togo</string>\r\n  <string>TON,Tonga</" +
            "string>\r\n  <string>TTO,Trinidad And Tobago</string>\r\n  <string>TUN,Tunisia</string>\r\n " +
            " <string>TUR,Turkey</string>\r\n  <string>TKM,Turkmenistan</string>\r\n  <string>TCA,Turks" +
            " And Caicos Islands</string>\r\n  <string>TUV,Tuvalu</string>\r\n  <string>UKR,Ukraine</stri" +
            "ng>\r\n  <string>ARE,United Arab Emirates</string>\r\n  <string>GBR,United Kingdom</string>" +
            "\r\n  <string>USA,United States</string>\r\n  <string>URY,Uruguay</string>\r\n  <string>UZB,Uz" +
            "bekistan</string>\r\n  <string>VUT,Vanuatu</string>\r\n  <string>VAT,Vatican City State (H" +
            "oly See)</string>\r\n  <string>VEN,Venezuela</string>\r\n  <string>VNM,Viet Nam</string>\r\n " +
            " <string>VGB,Virgin Islands (British)</string>\r\n  <string>VIR,Virgin Islands (U.S.)</str" +
            "ing>\r\n  <string>WLF,Wallis And Futuna Islands</string>\r\n  <string>YEM,Yemen</string>\r\n " +
            " <string>ZMB,Zambia</string>\r\n  <string>ZWE,Zimbabwe</string>\r\n</ArrayOfString>")]
        public global::System.Collections.Specialized.StringCollection Countries {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["Countries"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<ArrayOfString xmlns:xsi=\"http://www.w3.o" +
            "rg/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">\r\n  <stri" +
            "ng>AL,Alabama</string>\r\n  <string>AK,Alaska</string>\r\n  <string>AS,American Samoa</s" +
            "tring>\r\n  <string>AZ,Arizona</string>\r\n  <string>AR,Arkansas</string>\r\n  <string>CA,C" +
            "alifornia</string>\r\n  <string>CO,Colorado</string>\r\n  <string>CT,Connecticut</string>" +
            "\r\n  <string>DE,Delaware</string>\r\n  <string>DC,District Of Columbia</string>\r\n  <string" +
            ">FM,Fed. States Of Micronesia</string>\r\n  <string>FL,Florida</string>\r\n  <string>GA,Geo" +
            "rgia</string>\r\n  <string>GU,Guam</string>\r\n  <string>HI,Hawaii</string>\r\n  <string>ID" +
            ",Idaho</string>\r\n  <string>IL,Illinois</string>\r\n  <string>IN,Indiana</string>\r\n  <strin" +
            "g>IA,Iowa</string>\r\n  <string>KS,Kansas</string>\r\n  <string>KY,Kentucky</string>\r\n  <stri" +
            "ng>LA,Louisiana</string>\r\n  <string>ME,Maine</string>\r\n  <string>MH,Marshall Islands</s" +
            "tring>\r\n  <string>MD,Maryland</string>\r\n  <string>MA,Massachusetts</string>\r\n  <string>MI," +
            "Michigan</string>\r\n  <string>MN,Minnesota</string>\r\n  <string>MS,Mississippi</string>\r\n  <" +
            "string>MO,Missouri</string>\r\n  <string>MT,Montana</string>\r\n  <string>NE,Nebraska</string" +
            ">\r\n  <string>NV,Nevada</string>\r\n  <string>NH,New Hampshire</string>\r\n  <string>NJ,New Jerse" +
            "y</string>\r\n  <string>NM,New Mexico</string>\r\n  <string>NY,New York</string>\r\n  <string>NC" +
            ",North Carolina</string>\r\n  <string>ND,North Dakota</string>\r\n  <string>MP,Northern Mariana Is" +
            "lands</string>\r\n  <string>OH,Ohio</string>\r\n  <string>OK,Oklahoma</string>\r\n  <string>OR,Ore" +
            "gon</string>\r\n  <string>PW,Palau</string>\r\n  <string>PA,Pennsylvania</string>\r\n  <string>PR" +
            ",Puerto Rico</string>\r\n  <string>RI,Rhode Island</string>\r\n  <string>SC,South Carolina</s" +
            "tring>\r\n  <string>SD,South Dakota</string>\r\n  <string>TN,Tennessee</string>\r\n  <string>TX,Texas" +
            "</string>\r\n  <string>UT,Utah</string>\r\n  <string>VT,Vermont</string>\r\n  <string>VI,Virgin Islan" +
            "ds</string>\r\n  <string>VA,Virginia</string>\r\n  <string>WA,Washington</string>\r\n  <string>WV,We" +
            "st Virginia</string>\r\n  <string>WI,Wisconsin</string>\r\n  <string>WY,Wyoming</string>\r\n  <string" +
            ">AE,Armed Forces Africa</string>\r\n  <string>AA,Armed Forces Americas</string>\r\n  <string>AC,Arme" +
            "d Forces Canada</string>\r\n  <string>AE,Armed Forces Europe</string>\r\n  <string>AM,Armed Forces" +
            " Middle East</string>\r\n  <string>AP,Armed Forces Pacific</string>\r\n  <string>AB,Alberta</string" +
            ">\r\n  <string>BC,British Columbia</string>\r\n  <string>MB,Manitoba</string>\r\n  <string>NB,New Br" +
            "unswick</string>\r\n  <string>NF,Newfoundland</string>\r\n  <string>NS,Nova Scotia</string>\r\n  <st" +
            "ring>NT,Northwest Territory</string>\r\n  <string>ON,Ontario</string>\r\n  <string>PE,Prince Edwar" +
            "d Island</string>\r\n  <string>QC,Quebec</string>\r\n  <string>SK,Saskatchewan</string>\r\n  <string" +
            ">YK,Yukon</string>\r\n  <string>FP,Fleet Post Office </string>\r\n  <string>NU,Nunavut</string>\r\n" +
            "</ArrayOfString>")]
        public global::System.Collections.Specialized.StringCollection States {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["States"]));
            }
        }
    }
}
